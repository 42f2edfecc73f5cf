/*
 * Watches the native side tearing monitors down: Load registers a destroy observer with the
 * native library and raises OnStartDestroyMonitor / OnMonitorDestroyed for each monitor it
 * destroys. The callback delegates are held here, so they live as long as the handler.
 */

namespace CamMonitorNativeLibrary
{
    public class DestroyMonitorHandler
    {
        private readonly INativeCamMonitor _nativeCamMonitor;
        private CamMonitor_callback_func_OnStartDestroyMonitor _onStartDestroy;
        private CamMonitor_callback_func_OnMonitorDestroyed _onDestroyed;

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
            _nativeCamMonitor.Call_CamMonitor_RegisterOnDestroyMonitorsObserver(_onStartDestroy, _onDestroyed);
        }
    }
}
