/*
 * Declares the delegate shapes bound to the native monitor exports, mirroring most calls of the
 * monitor interface plus the registration functions. None carries
 * UnmanagedFunctionPointerAttribute, so each marshals with the platform default calling
 * convention, which is stdcall on 32-bit Windows, and the native exports must match it. Strings go
 * as null-terminated UTF-16 pointers, StringBuilder arguments are output buffers filled by native
 * code, and callback arguments become native function pointers.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace CamMonitorNativeLibrary
{
    /// <summary>
    /// Unlike the interface constructor, this takes a uid, the settings as an unmanaged pointer
    /// with a UInt64 size, and the access token last, so the settings object must be copied into
    /// unmanaged memory that stays valid for the call.
    /// </summary>
    public delegate Int64 Ctor_Func(Int64 uid, IntPtr settings, UInt64 settingsSize, [MarshalAs(UnmanagedType.LPWStr)] String accesstoken);
    public delegate void Dtor_Func(Int64 camMonitor);
    public delegate void Set_OnLoad_Func(Int64 camMonitor, IntPtr hwnd);
    public delegate Int32 Get_OverlayMode_Func(Int64 camMonitor);
    public delegate void Set_OverlayMode_Func(Int64 camMonitor, Int32 value);
    public delegate Int32 Get_CamMenuOptions_Func(Int64 camMonitor);
    public delegate void Set_CamMenuOptions_Func(Int64 camMonitor, Int32 value);
    public delegate Int32 Get_CamButtonsOptions_Func(Int64 camMonitor);
    public delegate void Set_CamButtonsOptions_Func(Int64 camMonitor, Int32 value);
    public delegate Int32 Get_MainPanelOptions_Func(Int64 camMonitor);
    public delegate void Set_MainPanelOptions_Func(Int64 camMonitor, Int32 value);
    public delegate Int32 Get_CamMenuProcessingOptions_Func(Int64 camMonitor);
    public delegate void Set_CamMenuProcessingOptions_Func(Int64 camMonitor, Int32 value);
    public delegate UInt32 Get_RestoreModeTimeout_Func(Int64 camMonitor);
    public delegate void Set_RestoreModeTimeout_Func(Int64 camMonitor, UInt32 value);
    public delegate Int32 Get_KeysOptions_Func(Int64 camMonitor);
    public delegate void Set_KeysOptions_Func(Int64 camMonitor, Int32 value);
    public delegate Int32 Get_ContextMenuMode_Func(Int64 camMonitor);
    public delegate void Set_ContextMenuMode_Func(Int64 camMonitor, Int32 value);
    /// <summary>
    /// Each of the five strings is marshaled as its own UTF-16 pointer, and a null string arrives
    /// as a null pointer rather than an empty string.
    /// </summary>
    public delegate void Connect_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] String ip, [MarshalAs(UnmanagedType.LPWStr)] String login, [MarshalAs(UnmanagedType.LPWStr)] String password, [MarshalAs(UnmanagedType.LPWStr)] String archpassword, [MarshalAs(UnmanagedType.LPWStr)] String uri);
    public delegate Int32 IsConnected_Func(Int64 camMonitor);
    /// <summary>
    /// The message text crosses as UTF-16, and DoReactMonitor_Func below has the identical shape,
    /// so only the bound export tells the two apart.
    /// </summary>
    public delegate Int32 SendRawMessage_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] String message);                                                                     
    public delegate Int32 DoReactMonitor_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] String message);                                                                     
    public delegate Int32 ShowCam_Func(Int64 camMonitor, Int32 camId, Int32 compress, Int32 show);
    public delegate Int32 Disconnect_Func(Int64 camMonitor);
    public delegate Int32 RemoveAllCams_Func(Int64 camMonitor);
    /// <summary>
    /// An LPWStr StringBuilder is sent as a native buffer of Capacity plus one characters and
    /// copied back up to the first null, so size should not exceed res.Capacity; a capacity of 64
    /// with size 64 fits.
    /// </summary>
    public delegate Int32 GetCurIpSafe_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder res, Int32 size);
    public delegate void SetCallBackOptions_Func(Int64 camMonitor, Int32 camId, Int32 options);
    public delegate Int32 GetCamProcessing_Func(Int64 camMonitor, Int32 camId, Int32 property, Int32 value);
    public delegate Int32 SetCamProcessing_Func(Int64 camMonitor, Int32 camId, Int32 property, Int32 value);
    public delegate Int32 SetCamSize_Func(Int64 camMonitor, Int32 camId, Int32 w, Int32 h);
    /// <summary>
    /// Follows the same buffer rule as GetCurIpSafe_Func, with quality as an extra Int32 before the
    /// buffer.
    /// </summary>
    public delegate Int32 GetCurrentFrameSafe_Func(Int64 camMonitor, Int32 camId, Int32 quality, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder res, Int32 size);
    public delegate Int32 GetLayoutSafe_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder res, Int32 size);
    public delegate void SetCamParams_Func(Int64 camMonitor, Int32 camId, Int32 wish_width, Int32 fps);
    public delegate void SetExportDir_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] String path);
    public delegate Int32 GetExportDirSafe_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder res, Int32 size);
    public delegate void SetParam_Func(Int64 camMonitor, [MarshalAs(UnmanagedType.LPWStr)] String paramName, [MarshalAs(UnmanagedType.LPWStr)] String paramValue);
    public delegate void OnSize_Func(Int64 camMonitor, Int32 cx, Int32 cy);
    
    /// <summary>
    /// The callback parameter is marshaled as a function pointer to a thunk for that delegate
    /// instance; if the delegate is collected while registered, native calls through the pointer
    /// fail, so the caller must hold a reference for as long as it can fire.
    /// </summary>
    public delegate void RegisterReadyStateChangeHandler_Func(Int64 camMonitor, CamMonitor_callback_func_ReadyStateChange callback);
    public delegate void RegisterOnMsgReceiveHandlerSafe_Func(Int64 camMonitor, CamMonitor_callback_func_OnMsgReceive callback);
    public delegate void RegisterOnCamListChangeHandler_Func(Int64 camMonitor, CamMonitor_callback_func_OnCamListChange callback);
    public delegate void RegisterOnConnectStateChangedHandler_Func(Int64 camMonitor, CamMonitor_callback_func_OnConnectStateChanged callback);
    public delegate void RegisterDblClickHandler_Func(Int64 camMonitor, CamMonitor_callback_func_DblClick callback);
    public delegate void RegisterMouseDownHandler_Func(Int64 camMonitor, CamMonitor_callback_func_MouseDown callback);
    public delegate void RegisterOnVideoFrameHandler_Func(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrame callback);
    public delegate void RegisterMouseUpHandler_Func(Int64 camMonitor, CamMonitor_callback_func_MouseUp callback);
    public delegate void RegisterMouseMoveHandler_Func(Int64 camMonitor, CamMonitor_callback_func_MouseMove callback);
    public delegate void RegisterOnMonitorEventHandler_Func(Int64 camMonitor, CamMonitor_callback_func_MonitorEvent callback);
    public delegate void RegisterOnVideoFrameExHandlerSafe_Func(Int64 camMonitor, CamMonitor_callback_func_OnVideoFrameEx callback);
    public delegate void RegisterOnUserTimeEnterHandler_Func(Int64 camMonitor, CamMonitor_callback_func_OnUserTimeEnter callback);
    public delegate void RegisterOnCameraSetupHandler_Func(Int64 camMonitor, CamMonitor_callback_func_OnCameraSetup callback);
    public delegate void RegisterOnLayoutSwitchedSafe_Func(Int64 camMonitor, CamMonitor_callback_func_OnLayoutSwitched callback);    

    /// <summary>
    /// The only function here taking a raw IntPtr instead of a monitor handle; it fills res under
    /// the same capacity rule.
    /// </summary>
    public delegate Int32 ReadString_Func(IntPtr str, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder res, Int32 size);

    public delegate Int32 CamMonitor_NeedChangeCamInfo_Func(Int64 camMonitor);
    public delegate void CamMonitor_RegisterOnAddCamInfo_Func(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback);
    /// <summary>
    /// Takes the same OnGotCamInfo callback type as the add registration above, but returns an
    /// Int32.
    /// </summary>
    public delegate Int32 CamMonitor_RegisterOnChangeCamInfo_Func(Int64 camMonitor, CamMonitor_callback_func_OnGotCamInfo callback);
    /// <summary>
    /// The load callback returns an Int64 to native code, so that return is marshaled back as a
    /// 64-bit value.
    /// </summary>
    public delegate Int32 CamMonitor_SetSaveConfigCallbacks_Func(Int64 camMonitor, CamMonitor_callback_func_SaveSettings onsave, CamMonitor_callback_func_LoadSettings onLoad);
}
