/*
 * Hosts a native camera-monitor object inside a Windows Forms control and exposes its features as
 * .NET members and events. The constructor loads the native library, wires the form events and
 * creates the native object, whose id is kept in _handle. Load then creates the callback delegates
 * and registers them, and most public methods forward a call with _handle. Native callbacks are
 * checked against _handle and passed to subscribers, mostly queued to the UI thread. Closing the
 * handle, a lost connection or Dispose tears the object down through Detach, and recreating the
 * window handle builds it again.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CommonTools;

namespace CamMonitorNativeLibrary
{
    public partial class CamMonitorControl
    {
        /// <summary>
        /// Each option property goes through one of these holders; ResetCallbacks resets them and
        /// InitCamMonitorNativeFuncs binds them to the native getter and setter, then pushes the
        /// values cached in the meantime, so the properties can be set before the native object is
        /// ready.
        /// </summary>
        private GetSetInProcs<int> _OverlayModeGs = new GetSetInProcs<int>();
        private GetSetInProcs<int> _CamMenuOptionsGs = new GetSetInProcs<int>();
        private GetSetInProcs<int> _CamButtonsOptionsGs = new GetSetInProcs<int>();
        private GetSetInProcs<int> _MainPanelOptionsGs = new GetSetInProcs<int>();
        private GetSetInProcs<int> _CamMenuProcessingOptionsGs = new GetSetInProcs<int>();
        private GetSetInProcs<UInt32> _RestoreModeTimeoutGs = new GetSetInProcs<UInt32>();
        private GetSetInProcs<int> _KeysOptionsGs = new GetSetInProcs<int>();
        private GetSetInProcs<int> _ContextMenuModeGs = new GetSetInProcs<int>();

        public long LoadedVersion
        {
            // -2 means no native monitor is loaded, for example after Detach has set
            // _nativeCamMonitor to null.
            get { return _nativeCamMonitor == null ? -2 : _nativeCamMonitor.LoadedVersion; }
        }

        public string DllImportVersions
        {
            get
            {
                // Joins the managed assembly version and the native version text with a newline;
                // the native text is empty once Detach has set _nativeCamMonitor to null.
                return string.Format("{0}\n{1}",
                    DllHelper.GetNetDllVersion("CamMonitorNativeLibrary.dll"),
                    _nativeCamMonitor == null ? string.Empty : _nativeCamMonitor.GetVersionInfo());
            }
        }

        public int OverlayMode
        {
            set { _OverlayModeGs.SetValue(value); }
            get { return _OverlayModeGs.GetValue(); }
        }

        public int CamMenuOptions
        {
            set { _CamMenuOptionsGs.SetValue(value); }
            get { return _CamMenuOptionsGs.GetValue(); }
        }

        public int CamButtonsOptions
        {
            set { _CamButtonsOptionsGs.SetValue(value); }
            get { return _CamButtonsOptionsGs.GetValue(); }
        }

        public int MainPanelOptions
        {
            set { _MainPanelOptionsGs.SetValue(value); }
            get { return _MainPanelOptionsGs.GetValue(); }
        }

        public int CamMenuProcessingOptions
        {
            set { _CamMenuProcessingOptionsGs.SetValue(value); }
            get { return _CamMenuProcessingOptionsGs.GetValue(); }
        }

        public UInt32 RestoreModeTimeout
        {
            set { _RestoreModeTimeoutGs.SetValue(value); }
            get { return _RestoreModeTimeoutGs.GetValue(); }
        }

        public int KeysOptions
        {
            set { _KeysOptionsGs.SetValue(value); }
            get { return _KeysOptionsGs.GetValue(); }
        }

        public int ContextMenuMode
        {
            set { _ContextMenuModeGs.SetValue(value); }
            get { return _ContextMenuModeGs.GetValue(); }
        }

        /// <summary>
        /// Chains with a fixed token string and the settings modal enabled.
        /// </summary>
        public CamMonitorControl() : this("00000000-0000-0000-0000-000000000000") { }

        public CamMonitorControl(string accesstoken) : this(accesstoken, true) { }

        public CamMonitorControl(string accessToken, bool enableSettingsModal)
        {
            // A design object is set first; InitWork replaces it with the loaded library except at
            // design time.
            _nativeCamMonitor = new NativeCamMonitorDesign();
            _needResetCallbacks = false;
            _accessTokenCashed = accessToken;
            _enableSettingsModalCashed = enableSettingsModal;
            // Order matters: the library must be loaded before InitCamMonitorNative creates the
            // native object, and InitializeComponent wires the Load handler that later registers
            // callbacks for that object.
            InitWork();
            InitializeComponent();
            InitCamMonitorNative();
        }


        public void Connect(string ip, string login, string password, string arch_password, string uri)
        {
            // Every forwarding method below passes _handle, which is 0 after Detach and before the
            // native object is created.
            _nativeCamMonitor.Call_CamMonitor_Connect(_handle, ip, login, password, arch_password, uri);
        }

        public int IsConnected()
        {
            return _nativeCamMonitor.Call_CamMonitor_IsConnected(_handle);
        }
        public int SendRawMessage(String message)
        {
            return _nativeCamMonitor.Call_CamMonitor_SendRawMessage(_handle, message);
        }

        public int DoReactMonitor(String message)
        {
            return _nativeCamMonitor.Call_CamMonitor_DoReactMonitor(_handle, message);
        }

        public int ShowCam(int camId, int compress, int show)
        {
            return _nativeCamMonitor.Call_CamMonitor_ShowCam(_handle, camId, compress, show);
        }

        public int Disconnect()
        {
            return _nativeCamMonitor.Call_CamMonitor_Disconnect(_handle);
        }

        public int RemoveAllCams()
        {
            return _nativeCamMonitor.Call_CamMonitor_RemoveAllCams(_handle);
        }

        public String GetCurIp()
        {
            // GetString keeps calling the native getter with a larger buffer until the text fits.
            return GetString((s, size) => _nativeCamMonitor.Call_CamMonitor_GetCurIpSafe(_handle, s, size));
        }

        public void SetCallBackOptions(int camId, int options)
        {
            _nativeCamMonitor.Call_CamMonitor_SetCallBackOptions(_handle, camId, options);
        }

        public int GetCamProcessing(int camId, int property, int value)
        {
            return _nativeCamMonitor.Call_CamMonitor_GetCamProcessing(_handle, camId, property, value);
        }

        public int SetCamProcessing(int camId, int property, int value)
        { 
            return _nativeCamMonitor.Call_CamMonitor_SetCamProcessing(_handle, camId, property, value);
        }

        public int SetCamSize(int camId, int w, int h)
        {
            return _nativeCamMonitor.Call_CamMonitor_SetCamSize(_handle, camId, w, h);
        }

        public String GetCurrentFrame(int camId, int quality)
        {
            return GetString((s, size) => _nativeCamMonitor.Call_CamMonitor_GetCurrentFrameSafe(_handle, camId, quality, s, size));
        }

        public String GetLayout()
        {
            return GetString((s, size) => _nativeCamMonitor.Call_CamMonitor_GetLayoutSafe(_handle, s, size));
        }

        public void SetCamParams(int camId, int wish_width, int fps)
        {
            _nativeCamMonitor.Call_CamMonitor_SetCamParams(_handle, camId, wish_width, fps);
        }

        public void SetExportDir(String path)
        {
            _nativeCamMonitor.Call_CamMonitor_SetExportDir(_handle, path);
        }

        public String GetExportDir()
        {
            return GetString((s, size) => _nativeCamMonitor.Call_CamMonitor_GetExportDirSafe(_handle, s, size));
        }

        public void SetParam(String paramName, String paramValue)
        {
            _nativeCamMonitor.Call_CamMonitor_SetParam(_handle, paramName, paramValue);
        }

        public INativeMsg CreateReactFromString(String react)
        {
            return _nativeCamMonitor.Call_CamMonitor_CreateReactFromString(_handle, react);
        }

        /// <summary>
        /// Each call adds the handlers again, so passing the same handler twice makes it run twice.
        /// The delegates passed down are created in InitCallbackDelegates on Load, so this must run
        /// after Load or null delegates reach the native side.
        /// </summary>
        public void SetSaveConfigCallbacks(_DCamMonitorEvents_OnSaveSettingsEventHandler onSave, _DCamMonitorEvents_OnLoadSettingsEventHandler onLoad)
        {
            OnSaveSettings += onSave;
            OnLoadSettings += onLoad;
            _nativeCamMonitor.Call_CamMonitor_SetSaveConfigCallbacks(_handle, _OnSaveSettings, _OnLoadSettings);
        }

        /// <summary>
        /// Runs once the window handle exists, which the registration step needs because it passes
        /// Handle to the native object.
        /// </summary>
        private void CamMonitorControl_Load(object sender, EventArgs e)
        {
            InitCallbackDelegates();
            InitCamMonitorNativeFuncs(false);
        }

        /// <summary>
        /// Creates the delegate instances held in fields, so each one stays referenced for as long
        /// as the native side may call it.
        /// </summary>
        private void InitCallbackDelegates()
        {
            _ReadyStateChange = ReadyStateChangeProc;
            _OnMsgReceive = OnMsgReceiveProc;
            _OnCamListChange = OnCamListChangeProc;
            _OnConnectStateChanged = OnConnectStateChangedProc;
            _DblClick = DblClickProc;
            _MouseDown = MouseDownProc;
            _OnVideoFrame = OnVideoFrameProc;
            _MouseUp = MouseUpProc;
            _MouseMove = MouseMoveProc;
            _MonitorEvent = MonitorEventProc;
            _OnVideoFrameEx = OnVideoFrameExProc;
            _OnUserTimeEnter = OnUserTimeEnterProc;
            _OnCameraSetup = OnCameraSetupProc;
            _OnLayoutSwitched = OnLayoutSwitchedProc;
            _OnGotCamInfo = OnGotCamInfoProc;
            _OnChangeCamInfo = OnChangeCamInfoProc;
            _OnSaveSettings = OnSaveSettingsProc;
            _OnLoadSettings = OnLoadSettingsProc;
        }

        public INativeMsg AsMessage(long handle)
        {
            // Takes a raw long handle, the same type that the cam-info and save-settings callbacks
            // carry.
            return _nativeCamMonitor.Call_CamMonitor_MessageFromRawHandle(handle);
        }

        private void CamMonitorControl_SizeChanged(object sender, EventArgs e)
        {
            // With no native object yet the size is remembered and applied by
            // InitCamMonitorNativeFuncs once callbacks are registered.
            if (_handle == 0) { _needResize = true; return; }
            _nativeCamMonitor.Call_CamMonitor_OnSize(_handle, Size.Width, Size.Height);
        }


        public void NeedChangeCamInfo()
        {
            _nativeCamMonitor.Call_CamMonitor_NeedChangeCamInfo(_handle);
        }

        /// <summary>
        /// Unlike SetSaveConfigCallbacks, the caller's delegates go straight to the native side, so
        /// the caller must keep them referenced while they are registered.
        /// </summary>
        public void SetSaveLoadConfigCallbacks(CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad)
        {
            _nativeCamMonitor.Call_CamMonitor_SetSaveLoadConfigCallbacks(_handle, onSave, onLoad);
        }

        private delegate int GetStringCallback(StringBuilder str, int size);

        public void ShowContextMenu()
        {
            _nativeCamMonitor.Call_CamMonitor_ShowContextMenu(_handle);
        }

        /// <summary>
        /// The callback fills the builder and returns the size it needs. Starting at 1000, a text
        /// needing 2500 makes the first call return 2500, the capacity grows to 2500 and a second
        /// call fills it; the loop stops once the returned size is no larger than the capacity.
        /// </summary>
        private String GetString(GetStringCallback callback)
        {
            StringBuilder builder = new StringBuilder(1000);

            bool needMem;

            do
            {
                needMem = false;
                int needSize = callback(builder, builder.Capacity);
                if (needSize > builder.Capacity)
                {
                    builder.Capacity = needSize;
                    needMem = true;
                }
            } while (needMem);

            return builder.ToString();
        }

        private String GetStringPtr(IntPtr sptr)
        {
            // Reads the text behind a native pointer through the same grow-and-retry loop.
            return GetString((s, size) => _nativeCamMonitor.Call_CamMonitor_ReadString(sptr, s, size));
        }

        public void BeginFormClosingHold()
        {
            // Allows only one hold at a time and needs a live native object.
            if (_formClosingHoldHandle != 0 || _handle == 0 || _nativeCamMonitor == null) return;
            // The handle is kept separately so the hold can still be released after Detach has
            // zeroed _handle.
            _formClosingHoldHandle = _handle;
            _nativeCamMonitor.Call_CamMonitor_HoldFrameForDispose(_handle);
        }

        private void EndFormClosingHold()
        {
            // Releases with the saved handle rather than _handle; both Detach and a cancelled
            // close end up here.
            if (_formClosingHoldHandle == 0 || _nativeCamMonitor == null) return;
            _nativeCamMonitor.Call_CamMonitor_ReleaseFrameForDispose(_formClosingHoldHandle);
            _formClosingHoldHandle = 0;
        }

        public void EndFormClosingHoldOnCancel()
        {
            EndFormClosingHold();
        }

        public void Detach()
        {
            // Destroys the native object and zeroes _handle so later size changes and holds see no
            // object.
            if (_handle != 0)
            {
                if (_nativeCamMonitor != null) _nativeCamMonitor.Call_CamMonitor_dtor(_handle);
                _handle = 0;
            }
            // Runs before _nativeCamMonitor is cleared, because the release needs it.
            EndFormClosingHold();
            _nativeCamMonitor = null;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Losing the window handle ends the native object; OnHandleCreated rebuilds it only
            // when the handle is being recreated.
            Detach();
            base.OnHandleDestroyed(e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The first creation is covered by the constructor and Load, so only a recreation
            // reloads the native object.
            if (RecreatingHandle)
            {
                ReloadCamMonitorNative();
            }
        }

        #region Events

        #region Threaded events

        private void ReadyStateChangeProc(long sender, int state)
        {
            // Native callbacks are queued to the UI thread with BeginInvoke. The sender check runs
            // when the queued work runs, so events from a native object replaced in the meantime
            // are dropped.
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && ReadyStateChange != null)
                    ReadyStateChange(this, new _DCamMonitorEvents_ReadyStateChangeEvent(state));
            }));
        }

        private void OnMsgReceiveProc(long sender, IntPtr pmsg)
        {
            // The text is copied to a managed string before queuing, so the queued work never
            // touches the native pointer.
            String msg = GetStringPtr(pmsg);
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && OnMsgReceive != null)
                    OnMsgReceive(this, new _DCamMonitorEvents_OnMsgReceiveEvent(msg));
            }));
        }


        private void OnCamListChangeProc(long sender, int camId, int action)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && OnCamListChange != null)
                    OnCamListChange(this, new _DCamMonitorEvents_OnCamListChangeEvent(camId, action));
            }));
        }


        private void OnConnectStateChangedProc(long sender, int state)
        {
            // State 2 is queued as one piece: the event is passed on before Detach zeroes _handle,
            // then callbacks are unregistered, the native object destroyed and the design object
            // put back, all on the UI thread.
            if (state == 2)
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    if (sender == _handle && OnConnectStateChanged != null)
                        OnConnectStateChanged(this, new _DCamMonitorEvents_OnConnectStateChangedEvent(state));
                    ResetCallbacks();
                    Detach();
                    _nativeCamMonitor = new NativeCamMonitorDesign();
                    BackColor = Color.FromKnownColor(KnownColor.LightSteelBlue);
                }));
            }
            else
            {
                BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && OnConnectStateChanged != null)
                    OnConnectStateChanged(this, new _DCamMonitorEvents_OnConnectStateChangedEvent(state));
            }));
            }
        }


        private void DblClickProc(long sender, int button, int shift, int x, int y)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && DblClick != null)
                    DblClick(this, new _DCamMonitorEvents_DblClickEvent(button, shift, x, y));
            }));
        }

        private void MouseDownProc(long sender, int button, int shift, int x, int y)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && MouseDownEvent != null)
                    MouseDownEvent(this, new _DCamMonitorEvents_MouseDownEvent(button, shift, x, y));
            }));
        }

        private void OnVideoFrameProc(long sender, int camId, double date, int fraction, IntPtr buffer, int size)
        {
            // Runs on the calling thread, not the UI thread, so handlers must marshal any UI work
            // themselves.
            if (sender == _handle && OnVideoFrame != null)
            {
                // The frame is copied into a managed array of size bytes; a null buffer gives a
                // zero-filled array of that length, and a size of 0 gives an empty array.
                Byte[] b = new Byte[size];
                if (buffer != IntPtr.Zero)
                    Marshal.Copy(buffer, b, 0, size);
                OnVideoFrame(this, new _DCamMonitorEvents_OnVideoFrameEvent(camId, date, fraction, b));
            }
        }

        private void MouseUpProc(long sender, int button, int shift, int x, int y)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && MouseUpEvent != null)
                    MouseUpEvent(this, new _DCamMonitorEvents_MouseUpEvent(button, shift, x, y));
            }));
        }


        private void MouseMoveProc(long sender, int button, int shift, int x, int y)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && MouseMoveEvent != null)
                    MouseMoveEvent(this, new _DCamMonitorEvents_MouseMoveEvent(button, shift, x, y));
            }));
        }


        private void MonitorEventProc(long sender, int eventType, int param1, int param2)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && OnMonitorEvent != null)
                    OnMonitorEvent(this, new _DCamMonitorEvents_OnMonitorEventEvent(eventType, param1, param2));
            }));
        }

        private void OnMsgReceiveExProc(long sender, String t, String id, String action, String paramsFormat, object par)
        {
            if (sender == _handle && OnMsgReceiveEx != null)
                OnMsgReceiveEx(this, new _DCamMonitorEvents_OnMsgReceiveExEvent(t, id, action, paramsFormat, par));
        }

        private void OnVideoFrameExProc(
            long sender,
            int camId,
            double date,
            int fraction,
            int milliseconds,
            String filename,
            int frameNumber,
            int totalFrames,
            String subtitles,
            IntPtr buffer,
            int size)
        {
            // Same copy rule as OnVideoFrameProc, also raised on the calling thread.
            if (sender == _handle && OnVideoFrameEx != null)
            {
                Byte[] b = new Byte[size];
                if (buffer != IntPtr.Zero)
                    Marshal.Copy(buffer, b, 0, size);
                OnVideoFrameEx(this, new _DCamMonitorEvents_OnVideoFrameExEvent(camId, date, fraction, milliseconds, filename,
                    frameNumber, totalFrames, subtitles, b));
            }
        }


        private void OnUserTimeEnterProc(long sender, int camId, double date)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && OnUserTimeEnter != null)
                    OnUserTimeEnter(this, new _DCamMonitorEvents_OnUserTimeEnterEvent(camId, date));
            }));
        }

        private void OnCameraSetupProc(long sender, int camId, IntPtr canSetup)
        {
            // Raised at once with the raw pointer, so handlers use it during the call.
            if (sender == _handle && OnCameraSetup != null)
                OnCameraSetup(this, new _DCamMonitorEvents_OnCameraSetupEvent(camId, canSetup));
        }


        private void OnLayoutSwitchedProc(long sender, IntPtr pmsg)
        {
            String msg = GetStringPtr(pmsg);
            BeginInvoke((MethodInvoker)(() =>
            {
                if (sender == _handle && OnLayoutSwitched != null)
                    OnLayoutSwitched(this, new _DCamMonitorEvents_OnLayoutSwitchedEvent(msg));
            }));
        }

        #endregion

        /// <summary>
        /// The handler's return value goes back to the native caller; 0 when no one subscribes or
        /// the sender is stale.
        /// </summary>
        private int OnGotCamInfoProc(long sender, long pmsg)
        {
            if (sender == _handle && OnGotCamInfo != null)
                return OnGotCamInfo(this, new _DCamMonitorEvents_OnGotCamInfo(pmsg));
            return 0;
        }

        /// <summary>
        /// Uses the same event argument type as OnGotCamInfoProc.
        /// </summary>
        private int OnChangeCamInfoProc(long sender, long pmsg)
        {
            if (sender == _handle && OnChangeCamInfo != null)
                return OnChangeCamInfo(this, new _DCamMonitorEvents_OnGotCamInfo(pmsg));
            return 0;
        }

        private void OnSaveSettingsProc(long sender, long msg)
        {
            if (sender == _handle && OnSaveSettings != null)
                OnSaveSettings(this, new _DCamMonitorEvents_OnSaveSettingsEvent(msg));
        }

        /// <summary>
        /// Returns what the load handler gives back, or 0 when no handler is set or the sender is
        /// stale.
        /// </summary>
        private long OnLoadSettingsProc(long sender)
        {
            if (sender == _handle && OnLoadSettings != null)
                return OnLoadSettings(this);
            return 0;
        }

        #endregion

        #region Design-time properties

        public event _DCamMonitorEvents_ReadyStateChangeEventHandler ReadyStateChange;
        public event _DCamMonitorEvents_OnMsgReceiveEventHandler OnMsgReceive;
        public event _DCamMonitorEvents_OnCamListChangeEventHandler OnCamListChange;
        public event _DCamMonitorEvents_OnConnectStateChangedEventHandler OnConnectStateChanged;
        public event _DCamMonitorEvents_DblClickEventHandler DblClick;
        public event _DCamMonitorEvents_MouseDownEventHandler MouseDownEvent;
        public event _DCamMonitorEvents_OnVideoFrameEventHandler OnVideoFrame;
        public event _DCamMonitorEvents_MouseUpEventHandler MouseUpEvent;
        public event _DCamMonitorEvents_MouseMoveEventHandler MouseMoveEvent;
        public event _DCamMonitorEvents_OnMonitorEventEventHandler OnMonitorEvent;
        public event _DCamMonitorEvents_OnMsgReceiveExEventHandler OnMsgReceiveEx;
        public event _DCamMonitorEvents_OnVideoFrameExEventHandler OnVideoFrameEx;
        public event _DCamMonitorEvents_OnUserTimeEnterEventHandler OnUserTimeEnter;
        public event _DCamMonitorEvents_OnCameraSetupEventHandler OnCameraSetup;
        public event _DCamMonitorEvents_OnLayoutSwitchedEventHandler OnLayoutSwitched;
        public event _DCamMonitorEvents_OnGotCamInfoEventHandler OnGotCamInfo;
        public event _DCamMonitorEvents_OnGotCamInfoEventHandler OnChangeCamInfo;
        /// <summary>
        /// Private events: they are filled only through SetSaveConfigCallbacks.
        /// </summary>
        private event _DCamMonitorEvents_OnSaveSettingsEventHandler OnSaveSettings;
        private event _DCamMonitorEvents_OnLoadSettingsEventHandler OnLoadSettings;

        #endregion
    }
}
