/*
 * Defines the managed contract for one native video control. Call_CamMonitor_ctor creates the
 * control and returns an Int64 handle, every later per-monitor call takes that handle first, and
 * Call_CamMonitor_dtor takes it back. Options are read and written as integer get/set pairs, and
 * text comes back through caller-supplied StringBuilder buffers with a size. Events reach managed
 * code through delegates passed to the Register methods. The destroy-observer pair is keyed by its
 * own returned Int64 rather than by a monitor handle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;

namespace CamMonitorNativeLibrary
{
    public interface INativeCamMonitor
    {
        // DLL and version control
        Int64 LoadedVersion { get; }
        bool IsDesignerMode { get; }
        /// <summary>
        /// Returns a nullable Color, so callers must handle null as well as a color.
        /// </summary>
        Nullable<Color> ChangeColor(Color currentColor);
        String GetVersionInfo();

        // Lib init:
        void Call_CamMonitor_InitLibrary();

        // Control Construnction
        Int64 Call_CamMonitor_ctor(String accessToken, NativeCamMonitorSettings settings);
        /// <summary>
        /// Takes the handle that Call_CamMonitor_ctor returned; no other member here returns a
        /// monitor handle.
        /// </summary>
        void Call_CamMonitor_dtor(Int64 camMonitor);
        /// <summary>
        /// Hands native code a window handle as an IntPtr, for example a Windows Forms
        /// Control.Handle.
        /// </summary>
        void Call_CamMonitor_set_OnLoad(Int64 camMonitor, IntPtr hwnd);

        // Style options
        Int32 Call_CamMonitor_get_OverlayMode(Int64 camMonitor);
        /// <summary>
        /// Style options are plain Int32 get/set pairs on one handle; the interface sets no range,
        /// so valid values are decided by the implementation.
        /// </summary>
        void Call_CamMonitor_set_OverlayMode(Int64 camMonitor, Int32 value);
        Int32 Call_CamMonitor_get_CamMenuOptions(Int64 camMonitor);
        void Call_CamMonitor_set_CamMenuOptions(Int64 camMonitor, Int32 value);
        Int32 Call_CamMonitor_get_CamButtonsOptions(Int64 camMonitor);
        void Call_CamMonitor_set_CamButtonsOptions(Int64 camMonitor, Int32 value);
        Int32 Call_CamMonitor_get_MainPanelOptions(Int64 camMonitor);
        void Call_CamMonitor_set_MainPanelOptions(Int64 camMonitor, Int32 value);
        Int32 Call_CamMonitor_get_CamMenuProcessingOptions(Int64 camMonitor);
        void Call_CamMonitor_set_CamMenuProcessingOptions(Int64 camMonitor, Int32 value);

        // Other perference
        UInt32 Call_CamMonitor_get_RestoreModeTimeout(Int64 camMonitor);
        /// <summary>
        /// The timeout is a UInt32, unlike the Int32 options around it, so it cannot carry a
        /// negative value; casting -1 to it yields 4294967295.
        /// </summary>
        void Call_CamMonitor_set_RestoreModeTimeout(Int64 camMonitor, UInt32 value);

        Int32 Call_CamMonitor_get_KeysOptions(Int64 camMonitor);
        void Call_CamMonitor_set_KeysOptions(Int64 camMonitor, Int32 value);
        Int32 Call_CamMonitor_get_ContextMenuMode(Int64 camMonitor);
        void Call_CamMonitor_set_ContextMenuMode(Int64 camMonitor, Int32 value);

        // Methods
        void Call_CamMonitor_Connect(Int64 camMonitor, String ip, String login, String password, String archpassword, String uri);
        /// <summary>
        /// Connect returns nothing, so whether a connection exists is read here as an Int32 or
        /// learned through the connect-state callback.
        /// </summary>
        Int32 Call_CamMonitor_IsConnected(Int64 camMonitor);
        Int32 Call_CamMonitor_SendRawMessage(Int64 camMonitor, String message);

        /*
        * DoReactMonitor
        * Replacement 'NativeMsg' class usage wherever possible
        */
        Int32 Call_CamMonitor_DoReactMonitor(Int64 camMonitor, String message);

        /// <summary>
        /// compress and show are Int32 values rather than bool, so callers pass numbers.
        /// </summary>
        Int32 Call_CamMonitor_ShowCam(Int64 camMonitor, Int32 camId, Int32 compress, Int32 show);
        Int32 Call_CamMonitor_Disconnect(Int64 camMonitor);
        Int32 Call_CamMonitor_RemoveAllCams(Int64 camMonitor);
        /// <summary>
        /// Safe readers fill a caller-owned StringBuilder; keep size no larger than res.Capacity,
        /// as with new StringBuilder(256) and size 256, so size never promises more room than the
        /// buffer has.
        /// </summary>
        Int32 Call_CamMonitor_GetCurIpSafe(Int64 camMonitor, StringBuilder res, Int32 size);
        /// <summary>
        /// options is an Int32 bit set like the CallbackOptions constants, applied to one camId;
        /// for example 1 | 4 gives 5.
        /// </summary>
        void Call_CamMonitor_SetCallBackOptions(Int64 camMonitor, Int32 camId, Int32 options);

        /// <summary>
        /// value is passed by value, so a read can only come back through the Int32 result.
        /// </summary>
        Int32 Call_CamMonitor_GetCamProcessing(Int64 camMonitor, Int32 camId, Int32 property, Int32 value);
        Int32 Call_CamMonitor_SetCamProcessing(Int64 camMonitor, Int32 camId, Int32 property, Int32 value);

        Int32 Call_CamMonitor_SetCamSize(Int64 camMonitor, Int32 camId, Int32 w, Int32 h);
        /// <summary>
        /// The frame is returned as text in res, not as bytes, so res needs room for that text at
        /// the chosen quality.
        /// </summary>
        Int32 Call_CamMonitor_GetCurrentFrameSafe(Int64 camMonitor, Int32 camId, Int32 quality, StringBuilder res, Int32 size);
        Int32 Call_CamMonitor_GetLayoutSafe(Int64 camMonitor, StringBuilder res, Int32 size);
        void Call_CamMonitor_SetCamParams(Int64 camMonitor, Int32 camId, Int32 wish_width, Int32 fps);
        void Call_CamMonitor_SetExportDir(Int64 camMonitor, String path);
        Int32 Call_CamMonitor_GetExportDirSafe(Int64 camMonitor, StringBuilder res, Int32 size);
        void Call_CamMonitor_SetParam(Int64 camMonitor, String paramName, String paramValue);
        void Call_CamMonitor_OnSize(Int64 camMonitor, Int32 cx, Int32 cy);

        // Event register
        void Call_CamMonitor_RegisterReadyStateChangeHandler(Int64 camMonitor, CamMonitor_callback_func_ReadyStateChange callback);
        /// <summary>
        /// When an implementation passes these delegates to native code as function pointers, the
        /// caller must keep each delegate object referenced for as long as it may fire, because the
        /// garbage collector does not see native copies and a collected delegate leaves native code
        /// calling freed memory.
        /// </summary>
        void Call_CamMonitor_RegisterOnMsgReceiveHandlerSafe(Int64 camMonitor, CamMonitor_callback_func_OnMsgReceive callback);
        void Call_CamMonitor_RegisterOnCamListChangeHandler(Int64 camMonitor, CamMonitor_callback_func_OnCamListChange callback);
        void Call_CamMonitor_RegisterOnConnectStateChangedHandler(Int64 camMonitor, CamMonitor_callback_func_OnConnectStateChanged callback);
        void Call_CamMonitor_RegisterDblClickHandler(Int64 camMonitor, CamMonitor_callback_func_DblClick callback);
        void Call_CamMonitor_RegisterMouseDownHandler(Int64 camMonitor, CamMonitor_callback_func_MouseDown callback);
        void Call_CamMonitor_RegisterOnVideoFrameHandler(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrame callback);
        void Call_CamMonitor_RegisterMouseUpHandler(Int64 camMonitor, CamMonitor_callback_func_MouseUp callback);
        void Call_CamMonitor_RegisterMouseMoveHandler(Int64 camMonitor, CamMonitor_callback_func_MouseMove callback);
        void Call_CamMonitor_RegisterOnMonitorEventHandler(Int64 camMonitor, CamMonitor_callback_func_MonitorEvent callback);
        void Call_CamMonitor_RegisterOnVideoFrameExHandler(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrameEx callback);
        void Call_CamMonitor_RegisterOnUserTimeEnterHandler(Int64 camMonitor, CamMonitor_callback_func_OnUserTimeEnter callback);
        void Call_CamMonitor_RegisterOnCameraSetupHandler(Int64 camMonitor, CamMonitor_callback_func_OnCameraSetup callback);
        void Call_CamMonitor_RegisterOnLayoutSwitchedSafe(Int64 camMonitor, CamMonitor_callback_func_OnLayoutSwitched callback);

        // Utilites - NOT COMPATIBLE
        Int32 Call_CamMonitor_ReadString(IntPtr str, StringBuilder res, Int32 size);
        void Call_CamMonitor_RegisterOnGotCamInfo(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback);

        // Create message form raw handle - NOT COMPATIBLE
        INativeMsg Call_CamMonitor_MessageFromRawHandle(Int64 msgHandle);

        // Event register - NOT COMPATIBLE
        void Call_CamMonitor_RegisterOnChangeCamInfo(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback);
        Int32 Call_CamMonitor_NeedChangeCamInfo(Int64 camMonitor);
        /// <summary>
        /// onSave receives an Int64 message handle while onLoad returns one, so the load delegate
        /// must produce a handle rather than consume it.
        /// </summary>
        void Call_CamMonitor_SetSaveLoadConfigCallbacks(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad);

        // Call context menu (std windows menu)
        void Call_CamMonitor_ShowContextMenu(Int64 camMonitor);

        // On destroy monitors callback manager methods
        Int64 Call_CamMonitor_RegisterOnDestroyMonitorsObserver(CamMonitor_callback_func_OnStartDestroyMonitor startDestroyCallback, CamMonitor_callback_func_OnMonitorDestroyed destroyedCallback);
        /// <summary>
        /// Takes the Int64 returned by Call_CamMonitor_RegisterOnDestroyMonitorsObserver, not a
        /// monitor handle.
        /// </summary>
        void Call_CamMonitor_UnregisterOnDestroyMonitorsObserver(Int64 uniqueObserverUid);

        /* Work with video frame for destroy safety
        * Dispose frame if it was obtained after the monitor was destroyed,
        * to avoid the creation of problem thread
        */
        void Call_CamMonitor_HoldFrameForDispose(Int64 camMonitor);
        /// <summary>
        /// Pairs with Call_CamMonitor_HoldFrameForDispose on the same handle.
        /// </summary>
        void Call_CamMonitor_ReleaseFrameForDispose(Int64 camMonitor);

        // Build react directly from its string representation
        INativeMsg Call_CamMonitor_CreateReactFromString(Int64 camMonitor, String react);

        /// <summary>
        /// Same delegate types and order as Call_CamMonitor_SetSaveLoadConfigCallbacks, with the
        /// save handler first and the load handler second.
        /// </summary>
        void Call_CamMonitor_SetSaveConfigCallbacks(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onSave, CamMonitor_callback_func_LoadSettings onLoad);
    }
}
