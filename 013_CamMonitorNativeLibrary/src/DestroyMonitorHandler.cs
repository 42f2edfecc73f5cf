/*
 * Watches the native side tearing monitors down: Load registers a destroy observer with the
 * native library and raises OnStartDestroyMonitor / OnMonitorDestroyed for each monitor it
 * destroys; Dispose unregisters it. The callback delegates are held here while registered.
 */
using System;

namespace CamMonitorNativeLibrary
{
    public class DestroyMonitorHandler : IDisposable
    {
        private readonly INativeCamMonitor _nativeCamMonitor;
        private CamMonitor_callback_func_OnStartDestroyMonitor _onStartDestroy;
        private CamMonitor_callback_func_OnMonitorDestroyed _onDestroyed;
        private long _observerUid;

        public event _DCamMonitorEvents_OnStartDestroyMonitorHandler OnStartDestroyMonitor;
        public event _DCamMonitorEvents_OnMonitorDestroyedHandler OnMonitorDestroyed;

        public DestroyMonitorHandler(INativeCamMonitor nativeCamMonitor)
        {
            _nativeCamMonitor = nativeCamMonitor;
        }

        public void Load()
        {
            _onStartDestroy = (uid, impl) =>
            {
                if (OnStartDestroyMonitor != null)
                    OnStartDestroyMonitor(this, new _DCamMonitorEvents_OnMonitorDestroy(uid, impl));
            };
            _onDestroyed = (uid, impl) =>
            {
                if (OnMonitorDestroyed != null)
                    OnMonitorDestroyed(this, new _DCamMonitorEvents_OnMonitorDestroy(uid, impl));
            };
            _observerUid = _nativeCamMonitor.Call_CamMonitor_RegisterOnDestroyMonitorsObserver(_onStartDestroy, _onDestroyed);
        }

        public void Dispose()
        {
            if (_observerUid == 0)
                return;
            _nativeCamMonitor.Call_CamMonitor_UnregisterOnDestroyMonitorsObserver(_observerUid);
            _observerUid = 0;
        }
    }
}
