/*
 * The design-time INativeCamMonitor: stands in when no native library is loaded (or in the
 * designer) and does nothing; every call returns 0, null or an empty text.
 */
using System;
using System.Drawing;
using System.Text;

namespace CamMonitorNativeLibrary
{
    /// <summary>
    /// Keeps no state at all: setters drop their values, getters return 0 and registrations drop
    /// their delegates. As a result no callback ever fires and nothing needs releasing.
    /// </summary>
    internal class NativeCamMonitorDesign : INativeCamMonitor
    {
        /// <summary>
        /// 0, where NativeCamMonitor reports the table's version.
        /// </summary>
        public Int64 LoadedVersion
        {
            get { return 0; }
        }

        public bool IsDesignerMode
        {
            get { return true; }
        }

        /// <summary>
        /// null, as in NativeCamMonitor.
        /// </summary>
        public Color? ChangeColor(Color currentColor)
        {
            return null;
        }

        /// <summary>
        /// Empty rather than null, so callers can show or concatenate it without a null check.
        /// </summary>
        public String GetVersionInfo()
        {
            return String.Empty;
        }

        /// <summary>
        /// Every method from here on keeps its interface signature and discards its arguments.
        /// </summary>
        public void Call_CamMonitor_InitLibrary() { }
        /// <summary>
        /// The handle is always 0, and the caller then passes that 0 back into every other method
        /// here, each of which ignores it.
        /// </summary>
        public Int64 Call_CamMonitor_ctor(String accessToken, NativeCamMonitorSettings settings) { return 0; }
        public void Call_CamMonitor_dtor(Int64 camMonitor) { }
        public void Call_CamMonitor_set_OnLoad(Int64 camMonitor, IntPtr hwnd) { }
        /// <summary>
        /// Nothing is stored, so a GetSetInProcs&lt;T&gt; bound to this pair reads 0 even right
        /// after SetValue(5). An unbound one would have returned the cached 5.
        /// </summary>
        public Int32 Call_CamMonitor_get_OverlayMode(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_OverlayMode(Int64 camMonitor, Int32 value) { }
        public Int32 Call_CamMonitor_get_CamMenuOptions(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_CamMenuOptions(Int64 camMonitor, Int32 value) { }
        public Int32 Call_CamMonitor_get_CamButtonsOptions(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_CamButtonsOptions(Int64 camMonitor, Int32 value) { }
        public Int32 Call_CamMonitor_get_MainPanelOptions(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_MainPanelOptions(Int64 camMonitor, Int32 value) { }
        public Int32 Call_CamMonitor_get_CamMenuProcessingOptions(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_CamMenuProcessingOptions(Int64 camMonitor, Int32 value) { }
        /// <summary>
        /// The unsigned RestoreModeTimeout getter returns 0, like the signed getters around it.
        /// </summary>
        public UInt32 Call_CamMonitor_get_RestoreModeTimeout(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_RestoreModeTimeout(Int64 camMonitor, UInt32 value) { }
        public Int32 Call_CamMonitor_get_KeysOptions(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_KeysOptions(Int64 camMonitor, Int32 value) { }
        public Int32 Call_CamMonitor_get_ContextMenuMode(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_set_ContextMenuMode(Int64 camMonitor, Int32 value) { }
        /// <summary>
        /// Connect does nothing, so IsConnected still returns 0 after it.
        /// </summary>
        public void Call_CamMonitor_Connect(Int64 camMonitor, String ip, String login, String password, String archpassword, String uri) { }
        public Int32 Call_CamMonitor_IsConnected(Int64 camMonitor) { return 0; }
        /// <summary>
        /// Message calls return 0 without reading the text.
        /// </summary>
        public Int32 Call_CamMonitor_SendRawMessage(Int64 camMonitor, String message) { return 0; }
        public Int32 Call_CamMonitor_DoReactMonitor(Int64 camMonitor, String message) { return 0; }
        public Int32 Call_CamMonitor_ShowCam(Int64 camMonitor, Int32 camId, Int32 compress, Int32 show) { return 0; }
        public Int32 Call_CamMonitor_Disconnect(Int64 camMonitor) { return 0; }
        public Int32 Call_CamMonitor_RemoveAllCams(Int64 camMonitor) { return 0; }
        /// <summary>
        /// The *Safe readers leave res untouched and return 0, so the caller gets back whatever the
        /// builder held before the call.
        /// </summary>
        public Int32 Call_CamMonitor_GetCurIpSafe(Int64 camMonitor, StringBuilder res, Int32 size) { return 0; }
        public void Call_CamMonitor_SetCallBackOptions(Int64 camMonitor, Int32 camId, Int32 options) { }
        public Int32 Call_CamMonitor_GetCamProcessing(Int64 camMonitor, Int32 camId, Int32 property, Int32 value) { return 0; }
        public Int32 Call_CamMonitor_SetCamProcessing(Int64 camMonitor, Int32 camId, Int32 property, Int32 value) { return 0; }
        public Int32 Call_CamMonitor_SetCamSize(Int64 camMonitor, Int32 camId, Int32 w, Int32 h) { return 0; }
        /// <summary>
        /// The frame reader also ignores camId and quality and writes nothing into res.
        /// </summary>
        public Int32 Call_CamMonitor_GetCurrentFrameSafe(Int64 camMonitor, Int32 camId, Int32 quality, StringBuilder res, Int32 size) { return 0; }
        public Int32 Call_CamMonitor_GetLayoutSafe(Int64 camMonitor, StringBuilder res, Int32 size) { return 0; }
        public void Call_CamMonitor_SetCamParams(Int64 camMonitor, Int32 camId, Int32 wish_width, Int32 fps) { }
        public void Call_CamMonitor_SetExportDir(Int64 camMonitor, String path) { }
        public Int32 Call_CamMonitor_GetExportDirSafe(Int64 camMonitor, StringBuilder res, Int32 size) { return 0; }
        public void Call_CamMonitor_SetParam(Int64 camMonitor, String paramName, String paramValue) { }
        public void Call_CamMonitor_OnSize(Int64 camMonitor, Int32 cx, Int32 cy) { }
        /// <summary>
        /// Registrations keep no reference to the delegate, so nothing here holds it alive and no
        /// event is ever raised from this side.
        /// </summary>
        public void Call_CamMonitor_RegisterReadyStateChangeHandler(Int64 camMonitor, CamMonitor_callback_func_ReadyStateChange callback) { }
        public void Call_CamMonitor_RegisterOnMsgReceiveHandlerSafe(Int64 camMonitor, CamMonitor_callback_func_OnMsgReceive callback) { }
        public void Call_CamMonitor_RegisterOnCamListChangeHandler(Int64 camMonitor, CamMonitor_callback_func_OnCamListChange callback) { }
        public void Call_CamMonitor_RegisterOnConnectStateChangedHandler(Int64 camMonitor, CamMonitor_callback_func_OnConnectStateChanged callback) { }
        public void Call_CamMonitor_RegisterDblClickHandler(Int64 camMonitor, CamMonitor_callback_func_DblClick callback) { }
        public void Call_CamMonitor_RegisterMouseDownHandler(Int64 camMonitor, CamMonitor_callback_func_MouseDown callback) { }
        public void Call_CamMonitor_RegisterOnVideoFrameHandler(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrame callback) { }
        public void Call_CamMonitor_RegisterMouseUpHandler(Int64 camMonitor, CamMonitor_callback_func_MouseUp callback) { }
        public void Call_CamMonitor_RegisterMouseMoveHandler(Int64 camMonitor, CamMonitor_callback_func_MouseMove callback) { }
        public void Call_CamMonitor_RegisterOnMonitorEventHandler(Int64 camMonitor, CamMonitor_callback_func_MonitorEvent callback) { }
        public void Call_CamMonitor_RegisterOnVideoFrameExHandler(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrameEx callback) { }
        public void Call_CamMonitor_RegisterOnUserTimeEnterHandler(Int64 camMonitor, CamMonitor_callback_func_OnUserTimeEnter callback) { }
        public void Call_CamMonitor_RegisterOnCameraSetupHandler(Int64 camMonitor, CamMonitor_callback_func_OnCameraSetup callback) { }
        public void Call_CamMonitor_RegisterOnLayoutSwitchedSafe(Int64 camMonitor, CamMonitor_callback_func_OnLayoutSwitched callback) { }
        /// <summary>
        /// res is not written here either.
        /// </summary>
        public Int32 Call_CamMonitor_ReadString(IntPtr str, StringBuilder res, Int32 size) { return 0; }
        public void Call_CamMonitor_RegisterOnGotCamInfo(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback) { }
        /// <summary>
        /// Returns null instead of a wrapper, as Call_CamMonitor_CreateReactFromString below also
        /// does. Callers of both message-creating methods have to handle a null INativeMsg.
        /// </summary>
        public INativeMsg Call_CamMonitor_MessageFromRawHandle(Int64 msgHandle) { return null; }
        public void Call_CamMonitor_RegisterOnChangeCamInfo(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback) { }
        public Int32 Call_CamMonitor_NeedChangeCamInfo(Int64 camMonitor) { return 0; }
        public void Call_CamMonitor_SetSaveLoadConfigCallbacks(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad) { }
        public void Call_CamMonitor_ShowContextMenu(Int64 camMonitor) { }
        /// <summary>
        /// The observer uid is 0, and the unregister method ignores any uid it is given.
        /// </summary>
        public Int64 Call_CamMonitor_RegisterOnDestroyMonitorsObserver(CamMonitor_callback_func_OnStartDestroyMonitor startDestroyCallback, CamMonitor_callback_func_OnMonitorDestroyed destroyedCallback) { return 0; }
        public void Call_CamMonitor_UnregisterOnDestroyMonitorsObserver(Int64 uniqueObserverUid) { }
        /// <summary>
        /// Hold and release do nothing, so any pairing the caller keeps has no effect here.
        /// </summary>
        public void Call_CamMonitor_HoldFrameForDispose(Int64 camMonitor) { }
        public void Call_CamMonitor_ReleaseFrameForDispose(Int64 camMonitor) { }
        /// <summary>
        /// No message is created and react is not parsed.
        /// </summary>
        public INativeMsg Call_CamMonitor_CreateReactFromString(Int64 camMonitor, String react) { return null; }
        /// <summary>
        /// Mirrors the second name NativeCamMonitor has for the config callbacks and, like
        /// Call_CamMonitor_SetSaveLoadConfigCallbacks above, drops both callbacks.
        /// </summary>
        public void Call_CamMonitor_SetSaveConfigCallbacks(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad) { }
    }
}
