/*
 * The INativeCamMonitor of a loaded native library: forwards every call to the matching entry of
 * the CamMonitorImportedSDK function table; messages are wrapped as NativeMsg.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CamMonitorNativeLibrary
{
    /// <summary>
    /// Holds no per-monitor state: every call takes the monitor handle returned by
    /// Call_CamMonitor_ctor and passes it straight to the native entry. One instance can therefore
    /// serve any number of monitors built from the same table.
    /// </summary>
    internal class NativeCamMonitor : INativeCamMonitor
    {
        /// <summary>
        /// Source of the unique id each native monitor is created with.
        /// </summary>
        private static long _lastMonitorUid;
        /// <summary>
        /// Set once in the constructor; every method below reaches the native library only through
        /// it.
        /// </summary>
        private readonly CamMonitorImportedSDK _sdk;

        public NativeCamMonitor(CamMonitorImportedSDK sdk)
        {
            _sdk = sdk;
        }

        public Int64 LoadedVersion
        {
            get { return _sdk.LoadedVersion; }
        }

        /// <summary>
        /// False marks a real native library; NativeCamMonitorDesign returns true.
        /// </summary>
        public bool IsDesignerMode
        {
            get { return false; }
        }

        /// <summary>
        /// Always null, the same answer NativeCamMonitorDesign gives.
        /// </summary>
        public Color? ChangeColor(Color currentColor)
        {
            return null;
        }

        /// <summary>
        /// With a LoadedVersion of 1 the text is "CamMonitorNative SDK 1".
        /// </summary>
        public String GetVersionInfo()
        {
            return "CamMonitorNative SDK " + _sdk.LoadedVersion;
        }

        /// <summary>
        /// There is nothing to set up, because by the time this object exists the loader has
        /// already found and copied the function table.
        /// </summary>
        public void Call_CamMonitor_InitLibrary()
        {
        }

        /// <summary>
        /// Copies the settings into a temporary unmanaged block and passes its address and byte
        /// size to the native constructor, together with a fresh uid and the token. The block is
        /// freed on return, so the native side can use the settings only during the call.
        /// </summary>
        public Int64 Call_CamMonitor_ctor(String accessToken, NativeCamMonitorSettings settings)
        {
            // NativeCamMonitorSettings has one bool, which the marshaller lays out as a 4-byte
            // Win32 BOOL by default. So size is 4, and the native side receives 4 as its length
            // argument.
            int size = Marshal.SizeOf(typeof(NativeCamMonitorSettings));
            IntPtr block = Marshal.AllocHGlobal(size);
            try
            {
                // False, because the block is fresh from AllocHGlobal and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(settings, block, false);
                // Interlocked.Increment on the static counter gives each monitor, across all
                // instances and threads, a distinct uid. The counter starts at 0, so the first
                // monitor gets 1 and the next gets 2.
                return _sdk.m_ctor(Interlocked.Increment(ref _lastMonitorUid), block, (UInt64)size, accessToken);
            }
            finally
            {
                // Runs even when the native call throws, so the block is freed on every path.
                Marshal.FreeHGlobal(block);
            }
        }

        /// <summary>
        /// Each one-line method from here on forwards its arguments unchanged to the entry of the
        /// matching name and returns its result, if any, with no checks in this class.
        /// </summary>
        public void Call_CamMonitor_dtor(Int64 camMonitor) { _sdk.m_dtor(camMonitor); }
        public void Call_CamMonitor_set_OnLoad(Int64 camMonitor, IntPtr hwnd) { _sdk.m_set_OnLoad(camMonitor, hwnd); }

        /// <summary>
        /// These getter and setter pairs take (handle, value), the shape of the Func&lt;long, T&gt;
        /// and Action&lt;long, T&gt; that GetSetInProcs&lt;T&gt; is bound with. Only
        /// RestoreModeTimeout uses an unsigned value.
        /// </summary>
        public Int32 Call_CamMonitor_get_OverlayMode(Int64 camMonitor) { return _sdk.m_get_OverlayMode(camMonitor); }
        public void Call_CamMonitor_set_OverlayMode(Int64 camMonitor, Int32 value) { _sdk.m_set_OverlayMode(camMonitor, value); }
        public Int32 Call_CamMonitor_get_CamMenuOptions(Int64 camMonitor) { return _sdk.m_get_CamMenuOptions(camMonitor); }
        public void Call_CamMonitor_set_CamMenuOptions(Int64 camMonitor, Int32 value) { _sdk.m_set_CamMenuOptions(camMonitor, value); }
        public Int32 Call_CamMonitor_get_CamButtonsOptions(Int64 camMonitor) { return _sdk.m_get_CamButtonsOptions(camMonitor); }
        public void Call_CamMonitor_set_CamButtonsOptions(Int64 camMonitor, Int32 value) { _sdk.m_set_CamButtonsOptions(camMonitor, value); }
        public Int32 Call_CamMonitor_get_MainPanelOptions(Int64 camMonitor) { return _sdk.m_get_MainPanelOptions(camMonitor); }
        public void Call_CamMonitor_set_MainPanelOptions(Int64 camMonitor, Int32 value) { _sdk.m_set_MainPanelOptions(camMonitor, value); }
        public Int32 Call_CamMonitor_get_CamMenuProcessingOptions(Int64 camMonitor) { return _sdk.m_get_CamMenuProcessingOptions(camMonitor); }
        public void Call_CamMonitor_set_CamMenuProcessingOptions(Int64 camMonitor, Int32 value) { _sdk.m_set_CamMenuProcessingOptions(camMonitor, value); }
        public UInt32 Call_CamMonitor_get_RestoreModeTimeout(Int64 camMonitor) { return _sdk.m_get_RestoreModeTimeout(camMonitor); }
        public void Call_CamMonitor_set_RestoreModeTimeout(Int64 camMonitor, UInt32 value) { _sdk.m_set_RestoreModeTimeout(camMonitor, value); }
        public Int32 Call_CamMonitor_get_KeysOptions(Int64 camMonitor) { return _sdk.m_get_KeysOptions(camMonitor); }
        public void Call_CamMonitor_set_KeysOptions(Int64 camMonitor, Int32 value) { _sdk.m_set_KeysOptions(camMonitor, value); }
        public Int32 Call_CamMonitor_get_ContextMenuMode(Int64 camMonitor) { return _sdk.m_get_ContextMenuMode(camMonitor); }
        public void Call_CamMonitor_set_ContextMenuMode(Int64 camMonitor, Int32 value) { _sdk.m_set_ContextMenuMode(camMonitor, value); }

        /// <summary>
        /// All five strings go to the native entry as given. Unlike Disconnect, this call returns
        /// nothing, so connection state has to be read through Call_CamMonitor_IsConnected.
        /// </summary>
        public void Call_CamMonitor_Connect(Int64 camMonitor, String ip, String login, String password, String archpassword, String uri)
        {
            _sdk.m_Connect(camMonitor, ip, login, password, archpassword, uri);
        }

        public Int32 Call_CamMonitor_IsConnected(Int64 camMonitor) { return _sdk.m_IsConnected(camMonitor); }
        public Int32 Call_CamMonitor_SendRawMessage(Int64 camMonitor, String message) { return _sdk.m_SendRawMessage(camMonitor, message); }
        public Int32 Call_CamMonitor_DoReactMonitor(Int64 camMonitor, String message) { return _sdk.m_DoReactMonitor(camMonitor, message); }
        public Int32 Call_CamMonitor_ShowCam(Int64 camMonitor, Int32 camId, Int32 compress, Int32 show) { return _sdk.m_ShowCam(camMonitor, camId, compress, show); }
        public Int32 Call_CamMonitor_Disconnect(Int64 camMonitor) { return _sdk.m_Disconnect(camMonitor); }
        public Int32 Call_CamMonitor_RemoveAllCams(Int64 camMonitor) { return _sdk.m_RemoveAllCams(camMonitor); }
        /// <summary>
        /// For the *Safe readers the native side fills res, whose marshalled buffer is sized from
        /// res.Capacity, so size should not exceed that capacity.
        /// </summary>
        public Int32 Call_CamMonitor_GetCurIpSafe(Int64 camMonitor, StringBuilder res, Int32 size) { return _sdk.m_GetCurIpSafe(camMonitor, res, size); }
        public void Call_CamMonitor_SetCallBackOptions(Int64 camMonitor, Int32 camId, Int32 options) { _sdk.m_SetCallBackOptions(camMonitor, camId, options); }
        public Int32 Call_CamMonitor_GetCamProcessing(Int64 camMonitor, Int32 camId, Int32 property, Int32 value) { return _sdk.m_GetCamProcessing(camMonitor, camId, property, value); }
        public Int32 Call_CamMonitor_SetCamProcessing(Int64 camMonitor, Int32 camId, Int32 property, Int32 value) { return _sdk.m_SetCamProcessing(camMonitor, camId, property, value); }
        public Int32 Call_CamMonitor_SetCamSize(Int64 camMonitor, Int32 camId, Int32 w, Int32 h) { return _sdk.m_SetCamSize(camMonitor, camId, w, h); }
        public Int32 Call_CamMonitor_GetCurrentFrameSafe(Int64 camMonitor, Int32 camId, Int32 quality, StringBuilder res, Int32 size) { return _sdk.m_GetCurrentFrameSafe(camMonitor, camId, quality, res, size); }
        public Int32 Call_CamMonitor_GetLayoutSafe(Int64 camMonitor, StringBuilder res, Int32 size) { return _sdk.m_GetLayoutSafe(camMonitor, res, size); }
        public void Call_CamMonitor_SetCamParams(Int64 camMonitor, Int32 camId, Int32 wish_width, Int32 fps) { _sdk.m_SetCamParams(camMonitor, camId, wish_width, fps); }
        public void Call_CamMonitor_SetExportDir(Int64 camMonitor, String path) { _sdk.m_SetExportDir(camMonitor, path); }
        public Int32 Call_CamMonitor_GetExportDirSafe(Int64 camMonitor, StringBuilder res, Int32 size) { return _sdk.m_GetExportDirSafe(camMonitor, res, size); }
        public void Call_CamMonitor_SetParam(Int64 camMonitor, String paramName, String paramValue) { _sdk.m_SetParam(camMonitor, paramName, paramValue); }
        public void Call_CamMonitor_OnSize(Int64 camMonitor, Int32 cx, Int32 cy) { _sdk.m_OnSize(camMonitor, cx, cy); }

        /// <summary>
        /// Each registration hands a delegate to native code. If the library stores the resulting
        /// function pointer, the caller must keep the delegate referenced for as long as it may be
        /// called, as DestroyMonitorHandler does with its fields.
        /// </summary>
        public void Call_CamMonitor_RegisterReadyStateChangeHandler(Int64 camMonitor, CamMonitor_callback_func_ReadyStateChange callback) { _sdk.m_RegisterReadyStateChangeHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnMsgReceiveHandlerSafe(Int64 camMonitor, CamMonitor_callback_func_OnMsgReceive callback) { _sdk.m_RegisterOnMsgReceiveHandlerSafe(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnCamListChangeHandler(Int64 camMonitor, CamMonitor_callback_func_OnCamListChange callback) { _sdk.m_RegisterOnCamListChangeHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnConnectStateChangedHandler(Int64 camMonitor, CamMonitor_callback_func_OnConnectStateChanged callback) { _sdk.m_RegisterOnConnectStateChangedHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterDblClickHandler(Int64 camMonitor, CamMonitor_callback_func_DblClick callback) { _sdk.m_RegisterDblClickHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterMouseDownHandler(Int64 camMonitor, CamMonitor_callback_func_MouseDown callback) { _sdk.m_RegisterMouseDownHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnVideoFrameHandler(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrame callback) { _sdk.m_RegisterOnVideoFrameHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterMouseUpHandler(Int64 camMonitor, CamMonitor_callback_func_MouseUp callback) { _sdk.m_RegisterMouseUpHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterMouseMoveHandler(Int64 camMonitor, CamMonitor_callback_func_MouseMove callback) { _sdk.m_RegisterMouseMoveHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnMonitorEventHandler(Int64 camMonitor, CamMonitor_callback_func_MonitorEvent callback) { _sdk.m_RegisterOnMonitorEventHandler(camMonitor, callback); }
        /// <summary>
        /// The interface method has no Safe suffix but goes to the
        /// m_RegisterOnVideoFrameExHandlerSafe entry.
        /// </summary>
        public void Call_CamMonitor_RegisterOnVideoFrameExHandler(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrameEx callback) { _sdk.m_RegisterOnVideoFrameExHandlerSafe(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnUserTimeEnterHandler(Int64 camMonitor, CamMonitor_callback_func_OnUserTimeEnter callback) { _sdk.m_RegisterOnUserTimeEnterHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnCameraSetupHandler(Int64 camMonitor, CamMonitor_callback_func_OnCameraSetup callback) { _sdk.m_RegisterOnCameraSetupHandler(camMonitor, callback); }
        public void Call_CamMonitor_RegisterOnLayoutSwitchedSafe(Int64 camMonitor, CamMonitor_callback_func_OnLayoutSwitched callback) { _sdk.m_RegisterOnLayoutSwitchedSafe(camMonitor, callback); }

        /// <summary>
        /// Takes a raw native string pointer rather than a monitor handle and copies it into res,
        /// under the same size rule as the *Safe readers.
        /// </summary>
        public Int32 Call_CamMonitor_ReadString(IntPtr str, StringBuilder res, Int32 size) { return _sdk.m_ReadString(str, res, size); }
        /// <summary>
        /// Registered through the entry named for adding cam info;
        /// Call_CamMonitor_RegisterOnChangeCamInfo below uses the same delegate type with a
        /// different entry.
        /// </summary>
        public void Call_CamMonitor_RegisterOnGotCamInfo(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback) { _sdk.m_CamMonitor_RegisterOnAddCamInfo(camMonitor, callback); }

        /// <summary>
        /// Wraps a handle this code does not own. Taking a reference first keeps the wrapper valid
        /// even after the original holder releases its own reference.
        /// </summary>
        public INativeMsg Call_CamMonitor_MessageFromRawHandle(Int64 msgHandle)
        {
            // The wrapper owns a reference of its own, released by its Dispose.
            _sdk.m_msg4c_AddRef(msgHandle);
            return new NativeMsg(_sdk, msgHandle);
        }

        public void Call_CamMonitor_RegisterOnChangeCamInfo(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback) { _sdk.m_CamMonitor_RegisterOnChangeCamInfo(camMonitor, callback); }
        public Int32 Call_CamMonitor_NeedChangeCamInfo(Int64 camMonitor) { return _sdk.m_CamMonitor_NeedChangeCamInfo(camMonitor); }
        /// <summary>
        /// Same entry as Call_CamMonitor_SetSaveConfigCallbacks at the end of the class, so both
        /// names set the same pair of callbacks.
        /// </summary>
        public void Call_CamMonitor_SetSaveLoadConfigCallbacks(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad) { _sdk.m_CamMonitor_SetSaveConfigCallbacks(camMonitor, onSave, onLoad); }
        public void Call_CamMonitor_ShowContextMenu(Int64 camMonitor) { _sdk.m_ShowContextMenu(camMonitor); }

        /// <summary>
        /// Not tied to any monitor handle; the returned Int64 is the uid that
        /// Call_CamMonitor_UnregisterOnDestroyMonitorsObserver takes.
        /// </summary>
        public Int64 Call_CamMonitor_RegisterOnDestroyMonitorsObserver(CamMonitor_callback_func_OnStartDestroyMonitor startDestroyCallback, CamMonitor_callback_func_OnMonitorDestroyed destroyedCallback)
        {
            return _sdk.m_RegisterOnDestroyMonitorsObserver(startDestroyCallback, destroyedCallback);
        }

        public void Call_CamMonitor_UnregisterOnDestroyMonitorsObserver(Int64 uniqueObserverUid) { _sdk.m_UnregisterOnDestroyMonitorsObserver(uniqueObserverUid); }
        /// <summary>
        /// Hold and release go to separate entries and this class keeps no count, so pairing them
        /// is left to the caller and the native library.
        /// </summary>
        public void Call_CamMonitor_HoldFrameForDispose(Int64 camMonitor) { _sdk.m_HoldFrameForDispose(camMonitor); }
        public void Call_CamMonitor_ReleaseFrameForDispose(Int64 camMonitor) { _sdk.m_ReleaseFrameForDispose(camMonitor); }

        /// <summary>
        /// Builds an empty message through the wide-character create entry and fills it by parsing
        /// react with NativeMsg.FromString. The created handle goes to the wrapper without the
        /// AddRef that Call_CamMonitor_MessageFromRawHandle takes.
        /// </summary>
        public INativeMsg Call_CamMonitor_CreateReactFromString(Int64 camMonitor, String react)
        {
            var msg = new NativeMsg(_sdk, _sdk.m_msg4c_CreateMessageW(0, String.Empty, String.Empty, String.Empty));
            msg.FromString(react);
            return msg;
        }

        /// <summary>
        /// Does the identical forward to Call_CamMonitor_SetSaveLoadConfigCallbacks, so either name
        /// reaches m_CamMonitor_SetSaveConfigCallbacks.
        /// </summary>
        public void Call_CamMonitor_SetSaveConfigCallbacks(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad) { _sdk.m_CamMonitor_SetSaveConfigCallbacks(camMonitor, onSave, onLoad); }
    }
}
