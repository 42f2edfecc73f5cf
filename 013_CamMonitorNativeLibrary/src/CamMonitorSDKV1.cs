/*
 * The function table that the native monitor library exports (version 1): the SDK version
 * followed by one function pointer per entry, in the order CamMonitorImportedSDK reads them.
 * NativeCamMonitorVersionedLoader copies it out of the loaded module.
 */
using System;
using System.Runtime.InteropServices;

namespace CamMonitorNativeLibrary
{
    /// <summary>
    /// Sequential layout makes the field order the memory order that Marshal.PtrToStructure reads
    /// from the exported table. Each field must therefore stay in the slot the native library
    /// fills. Inserting, removing or reordering one field shifts every later pointer onto the wrong
    /// function.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class CamMonitorSDKV1
    {
        /// <summary>
        /// The version is a fixed 8-byte field, so the first pointer starts at offset 8 in both
        /// 32-bit and 64-bit processes. After that each slot is IntPtr.Size wide, which puts m_dtor
        /// at 16 on 64-bit and at 12 on 32-bit.
        /// </summary>
        public long m_sdkVersion;
        /// <summary>
        /// From here on all 83 fields are raw entry addresses of IntPtr.Size each. The last one,
        /// m_ReleaseFrameForDispose, lies at 8 + 82 × 8 = 664 on 64-bit and at 8 + 82 × 4 = 336 on
        /// 32-bit.
        /// </summary>
        public IntPtr m_ctor;
        public IntPtr m_dtor;
        public IntPtr m_set_OnLoad;
        public IntPtr m_get_OverlayMode;
        public IntPtr m_set_OverlayMode;
        public IntPtr m_get_CamMenuOptions;
        public IntPtr m_set_CamMenuOptions;
        public IntPtr m_get_CamButtonsOptions;
        public IntPtr m_set_CamButtonsOptions;
        public IntPtr m_get_MainPanelOptions;
        public IntPtr m_set_MainPanelOptions;
        public IntPtr m_get_CamMenuProcessingOptions;
        public IntPtr m_set_CamMenuProcessingOptions;
        public IntPtr m_get_RestoreModeTimeout;
        public IntPtr m_set_RestoreModeTimeout;
        public IntPtr m_get_KeysOptions;
        public IntPtr m_set_KeysOptions;
        public IntPtr m_Connect;
        public IntPtr m_IsConnected;
        public IntPtr m_SendRawMessage;
        public IntPtr m_DoReactMonitor;
        public IntPtr m_ShowCam;
        public IntPtr m_Disconnect;
        public IntPtr m_RemoveAllCams;
        public IntPtr m_GetCurIpSafe;
        public IntPtr m_SetCallBackOptions;
        public IntPtr m_GetCamProcessing;
        public IntPtr m_SetCamProcessing;
        public IntPtr m_SetCamSize;
        public IntPtr m_GetCurrentFrameSafe;
        public IntPtr m_GetLayoutSafe;
        public IntPtr m_SetCamParams;
        public IntPtr m_SetExportDir;
        public IntPtr m_GetExportDirSafe;
        public IntPtr m_SetParam;
        public IntPtr m_OnSize;
        public IntPtr m_RegisterReadyStateChangeHandler;
        public IntPtr m_RegisterOnMsgReceiveHandlerSafe;
        public IntPtr m_RegisterOnCamListChangeHandler;
        public IntPtr m_RegisterOnConnectStateChangedHandler;
        public IntPtr m_RegisterDblClickHandler;
        public IntPtr m_RegisterMouseDownHandler;
        public IntPtr m_RegisterOnVideoFrameHandler;
        public IntPtr m_RegisterMouseUpHandler;
        public IntPtr m_RegisterMouseMoveHandler;
        public IntPtr m_RegisterOnMonitorEventHandler;
        public IntPtr m_RegisterOnVideoFrameExHandlerSafe;
        public IntPtr m_RegisterOnUserTimeEnterHandler;
        public IntPtr m_RegisterOnCameraSetupHandler;
        public IntPtr m_RegisterOnLayoutSwitchedSafe;
        public IntPtr m_ReadString;
        public IntPtr m_CamMonitor_RegisterOnAddCamInfo;
        /// <summary>
        /// The msg4c entries act on native message handles. NativeCamMonitor calls the create and
        /// AddRef entries of these names directly and passes the whole bound table to NativeMsg for
        /// the rest.
        /// </summary>
        public IntPtr m_msg4c_CreateMessageW;
        public IntPtr m_msg4c_CreateMessageA;
        public IntPtr m_msg4c_DecRef;
        public IntPtr m_msg4c_GetUnsafePtr;
        public IntPtr m_msg4c_CopyFrom;
        public IntPtr m_msg4c_MsgToString_SafeW;
        public IntPtr m_msg4c_ParamsToString_SafeW;
        public IntPtr m_msg4c_GetSourceType_SafeW;
        public IntPtr m_msg4c_SetSourceTypeW;
        public IntPtr m_msg4c_GetSourceId_SafeW;
        public IntPtr m_msg4c_SetSourceIdW;
        public IntPtr m_msg4c_GetAction_SafeW;
        public IntPtr m_msg4c_SetActionW;
        public IntPtr m_msg4c_GetParam_SafeW;
        public IntPtr m_msg4c_SetParamW;
        public IntPtr m_msg4c_StringToMsgW;
        public IntPtr m_msg4c_StringToParamsW;
        public IntPtr m_msg4c_MsgToDelimetedString_SafeW;
        public IntPtr m_msg4c_Clone;
        public IntPtr m_msg4c_CoreEvent2React;
        public IntPtr m_msg4c_AddRef;
        public IntPtr m_CamMonitor_SetSaveConfigCallbacks;
        public IntPtr m_CamMonitor_RegisterOnChangeCamInfo;
        public IntPtr m_CamMonitor_NeedChangeCamInfo;
        /// <summary>
        /// The context-menu option entries sit here rather than beside the other option getters and
        /// setters. Only the position counts, so they must stay after
        /// m_CamMonitor_NeedChangeCamInfo.
        /// </summary>
        public IntPtr m_get_ContextMenuMode;
        public IntPtr m_set_ContextMenuMode;
        public IntPtr m_ShowContextMenu;
        /// <summary>
        /// Registering a destroy observer takes no monitor handle, unlike most entries above. The
        /// Int64 it returns is what the unregister entry right after it expects.
        /// </summary>
        public IntPtr m_RegisterOnDestroyMonitorsObserver;
        public IntPtr m_UnregisterOnDestroyMonitorsObserver;
        public IntPtr m_HoldFrameForDispose;
        public IntPtr m_ReleaseFrameForDispose;
    }
}
