/*
 * Wraps a native monitor library's function table, handed over as a CamMonitorSDKV1 object of raw
 * function pointers, in an object whose public delegate fields managed code calls directly. The
 * constructor walks the table once and passes each pointer, with its matching delegate type, to
 * SetFuncFromPtr, which asks the marshaller for a callable delegate. Midway through, it calls
 * SetNopsToLastVersion, which fills the ANSI message-text fields with stubs that throw
 * NotImplementedException while the compile-time flag stays false. After construction the
 * delegates are plain public fields. The only other state is the retained table, which
 * LoadedVersion reads for its version number.
 */
using System;
using System.Runtime.InteropServices;
using CamMonitorNativeLibrary;
using System.Text;
using System.Windows.Forms;



namespace CamMonitorNativeLibrary
{
    /// <summary>
    /// Holds one delegate per exported entry. Every field is public and writable, so any caller can
    /// replace a binding after construction, and every later caller then gets the replacement.
    /// </summary>
    public class CamMonitorImportedSDK
    {
	    /// <summary>
	    /// Compile-time constant. Because it is false, the branch in SetNopsToLastVersion is always
	    /// taken, and turning the ANSI stubs off needs a rebuild, not a runtime setting.
	    /// </summary>
	    const bool EnableAnsiEncodingSdkVersion = false;

        /// <summary>
        /// Reads the version from the retained sdk object on every access instead of caching it. If
        /// sdk was null, the getter throws NullReferenceException.
        /// </summary>
        public long LoadedVersion 
        {
            get
            {
                return (sdk.m_sdkVersion);
            }
        }

        /// <summary>
        /// The table the delegates were built from, kept after construction. Its pointer fields
        /// feed every SetFuncFromPtr call, and its m_sdkVersion backs LoadedVersion.
        /// </summary>
        public CamMonitorSDKV1 sdk;
        
        /// <summary>
        /// Each field below pairs with one pointer in sdk. A delegate built from a native pointer
        /// calls straight into the library, so the library must stay loaded for as long as any of
        /// these fields is invoked.
        /// </summary>
        public Ctor_Func m_ctor;
        public Dtor_Func m_dtor;
        public Set_OnLoad_Func m_set_OnLoad;
        public Get_OverlayMode_Func m_get_OverlayMode;
        public Set_OverlayMode_Func m_set_OverlayMode;
        public Get_CamMenuOptions_Func m_get_CamMenuOptions;
        public Set_CamMenuOptions_Func m_set_CamMenuOptions;
        public Get_CamButtonsOptions_Func m_get_CamButtonsOptions;
        public Set_CamButtonsOptions_Func m_set_CamButtonsOptions;
        public Get_MainPanelOptions_Func m_get_MainPanelOptions;
        public Set_MainPanelOptions_Func m_set_MainPanelOptions;
        public Get_CamMenuProcessingOptions_Func m_get_CamMenuProcessingOptions;
        public Set_CamMenuProcessingOptions_Func m_set_CamMenuProcessingOptions;
        public Get_RestoreModeTimeout_Func m_get_RestoreModeTimeout;
        public Set_RestoreModeTimeout_Func m_set_RestoreModeTimeout;
        public Get_KeysOptions_Func m_get_KeysOptions;
        public Set_KeysOptions_Func m_set_KeysOptions;
        public Connect_Func m_Connect;
        public IsConnected_Func m_IsConnected;
        public SendRawMessage_Func m_SendRawMessage;
        public DoReactMonitor_Func m_DoReactMonitor;
        public ShowCam_Func m_ShowCam;
        public Disconnect_Func m_Disconnect;
        public RemoveAllCams_Func m_RemoveAllCams;
        public GetCurIpSafe_Func m_GetCurIpSafe;
        public SetCallBackOptions_Func m_SetCallBackOptions;
        public GetCamProcessing_Func m_GetCamProcessing;
        public SetCamProcessing_Func m_SetCamProcessing;
        public SetCamSize_Func m_SetCamSize;
        public GetCurrentFrameSafe_Func m_GetCurrentFrameSafe;
        public GetLayoutSafe_Func m_GetLayoutSafe;
        public SetCamParams_Func m_SetCamParams;
        public SetExportDir_Func m_SetExportDir;
        public GetExportDirSafe_Func m_GetExportDirSafe;
        public SetParam_Func m_SetParam;
        public OnSize_Func m_OnSize;
        public RegisterReadyStateChangeHandler_Func m_RegisterReadyStateChangeHandler;
        public RegisterOnMsgReceiveHandlerSafe_Func m_RegisterOnMsgReceiveHandlerSafe;
        public RegisterOnCamListChangeHandler_Func m_RegisterOnCamListChangeHandler;
        public RegisterOnConnectStateChangedHandler_Func m_RegisterOnConnectStateChangedHandler;
        public RegisterDblClickHandler_Func m_RegisterDblClickHandler;
        public RegisterMouseDownHandler_Func m_RegisterMouseDownHandler;
        public RegisterOnVideoFrameHandler_Func m_RegisterOnVideoFrameHandler;
        public RegisterMouseUpHandler_Func m_RegisterMouseUpHandler;
        public RegisterMouseMoveHandler_Func m_RegisterMouseMoveHandler;
        public RegisterOnMonitorEventHandler_Func m_RegisterOnMonitorEventHandler;
        public RegisterOnVideoFrameExHandlerSafe_Func m_RegisterOnVideoFrameExHandlerSafe;
        public RegisterOnUserTimeEnterHandler_Func m_RegisterOnUserTimeEnterHandler;
        public RegisterOnCameraSetupHandler_Func m_RegisterOnCameraSetupHandler;
        public RegisterOnLayoutSwitchedSafe_Func m_RegisterOnLayoutSwitchedSafe;
        public ReadString_Func m_ReadString;
        public Get_ContextMenuMode_Func m_get_ContextMenuMode;
        public Set_ContextMenuMode_Func m_set_ContextMenuMode;
        public ShowContextMenu_Func m_ShowContextMenu;
        public CamMonitor_RegisterOnAddCamInfo_Func m_CamMonitor_RegisterOnAddCamInfo;
        public msg4c_CreateMessageW_Func m_msg4c_CreateMessageW;
        public msg4c_CreateMessageA_Func m_msg4c_CreateMessageA;
        public msg4c_DecRef_Func m_msg4c_DecRef;
        public msg4c_GetUnsafePtr_Func m_msg4c_GetUnsafePtr;
        public msg4c_CopyFrom_Func m_msg4c_CopyFrom;
        public msg4c_MsgToString_SafeW_Func m_msg4c_MsgToString_SafeW;
        public msg4c_ParamsToString_SafeW_Func m_msg4c_ParamsToString_SafeW;
        public msg4c_GetSourceType_SafeW_Func m_msg4c_GetSourceType_SafeW;
        public msg4c_SetSourceTypeW_Func m_msg4c_SetSourceTypeW;
        public msg4c_GetSourceId_SafeW_Func m_msg4c_GetSourceId_SafeW;
        public msg4c_SetSourceIdW_Func m_msg4c_SetSourceIdW;
        public msg4c_GetAction_SafeW_Func m_msg4c_GetAction_SafeW;
        public msg4c_SetActionW_Func m_msg4c_SetActionW;
        public msg4c_GetParam_SafeW_Func m_msg4c_GetParam_SafeW;
        public msg4c_SetParamW_Func m_msg4c_SetParamW;
        public msg4c_StringToMsgW_Func m_msg4c_StringToMsgW;
        public msg4c_StringToParamsW_Func m_msg4c_StringToParamsW;
        public msg4c_MsgToDelimetedString_SafeW_Func m_msg4c_MsgToDelimetedString_SafeW;
        public msg4c_Clone_Func m_msg4c_Clone;
        public msg4c_CoreEvent2React_Func m_msg4c_CoreEvent2React;
        /// <summary>
        /// The ANSI text fields from here through m_msg4c_MsgToDelimetedString_SafeA are never
        /// bound from the table; the constructor assigns them only through SetNopsToLastVersion.
        /// With the flag false, every call on them throws NotImplementedException, so callers must
        /// use the matching W field, for example m_msg4c_GetAction_SafeW instead of
        /// m_msg4c_GetAction_SafeA.
        /// </summary>
        public msg4c_MsgToString_SafeA_Func m_msg4c_MsgToString_SafeA;
        public msg4c_ParamsToString_SafeA_Func m_msg4c_ParamsToString_SafeA;
        public msg4c_GetSourceType_SafeA_Func m_msg4c_GetSourceType_SafeA;
        public msg4c_SetSourceTypeA_Func m_msg4c_SetSourceTypeA;
        public msg4c_GetSourceId_SafeA_Func m_msg4c_GetSourceId_SafeA;
        public msg4c_SetSourceIdA_Func m_msg4c_SetSourceIdA;
        public msg4c_GetAction_SafeA_Func m_msg4c_GetAction_SafeA;
        public msg4c_SetActionA_Func m_msg4c_SetActionA;
        public msg4c_GetParam_SafeA_Func m_msg4c_GetParam_SafeA;
        public msg4c_SetParamA_Func m_msg4c_SetParamA;
        public msg4c_StringToMsgA_Func m_msg4c_StringToMsgA;
        public msg4c_StringToParamsA_Func m_msg4c_StringToParamsA;
        public msg4c_MsgToDelimetedString_SafeA_Func m_msg4c_MsgToDelimetedString_SafeA;
        /// <summary>
        /// Although it sits among the ANSI fields, this one is bound from the table like the W
        /// functions and works whatever the flag is.
        /// </summary>
        public msg4c_AddRef_Func m_msg4c_AddRef;
        public CamMonitor_SetSaveConfigCallbacks_Func m_CamMonitor_SetSaveConfigCallbacks;
        public CamMonitor_RegisterOnChangeCamInfo_Func m_CamMonitor_RegisterOnChangeCamInfo;
        public CamMonitor_NeedChangeCamInfo_Func m_CamMonitor_NeedChangeCamInfo;
        public RegisterOnDestroyMonitorsObserver_Func m_RegisterOnDestroyMonitorsObserver;
        public UnregisterOnDestroyMonitorsObserver_Func m_UnregisterOnDestroyMonitorsObserver;
        /// <summary>
        /// These two are bound only after SetNopsToLastVersion has run, together with the
        /// context-menu and destroy-observer fields.
        /// </summary>
        public HoldFrameForDispose_Func m_HoldFrameForDispose;
        public ReleaseFrameForDispose_Func m_ReleaseFrameForDispose;

	/// <summary>
	/// Binds the entries in a fixed order. If any pointer is zero or cannot be marshalled,
	/// GetDelegateForFunctionPointer throws inside the constructor and the exception propagates, so
	/// no partly bound instance ever reaches the caller.
	/// </summary>
	public CamMonitorImportedSDK(CamMonitorSDKV1 sdk)
        {
            // Stored before any binding, so every SetFuncFromPtr call below reads its pointer from
            // the same table that LoadedVersion later reports on.
            this.sdk = sdk;

            // Each call names the delegate type explicitly. That type fixes the calling convention
            // and parameter marshalling used when the native function is invoked, so a mismatch
            // between the type and the real export is not detected here; it only shows up when the
            // delegate is called.
            SetFuncFromPtr<Ctor_Func>(out m_ctor, this.sdk.m_ctor);
            SetFuncFromPtr<Dtor_Func>(out m_dtor, this.sdk.m_dtor);
            SetFuncFromPtr<Set_OnLoad_Func>(out m_set_OnLoad, this.sdk.m_set_OnLoad);
            SetFuncFromPtr<Get_OverlayMode_Func>(out m_get_OverlayMode, this.sdk.m_get_OverlayMode);
            SetFuncFromPtr<Set_OverlayMode_Func>(out m_set_OverlayMode, this.sdk.m_set_OverlayMode);
            SetFuncFromPtr<Get_CamMenuOptions_Func>(out m_get_CamMenuOptions, this.sdk.m_get_CamMenuOptions);
            SetFuncFromPtr<Set_CamMenuOptions_Func>(out m_set_CamMenuOptions, this.sdk.m_set_CamMenuOptions);
            SetFuncFromPtr<Get_CamButtonsOptions_Func>(out m_get_CamButtonsOptions, this.sdk.m_get_CamButtonsOptions);
            SetFuncFromPtr<Set_CamButtonsOptions_Func>(out m_set_CamButtonsOptions, this.sdk.m_set_CamButtonsOptions);
            SetFuncFromPtr<Get_MainPanelOptions_Func>(out m_get_MainPanelOptions, this.sdk.m_get_MainPanelOptions);
            SetFuncFromPtr<Set_MainPanelOptions_Func>(out m_set_MainPanelOptions, this.sdk.m_set_MainPanelOptions);
            SetFuncFromPtr<Get_CamMenuProcessingOptions_Func>(out m_get_CamMenuProcessingOptions, this.sdk.m_get_CamMenuProcessingOptions);
            SetFuncFromPtr<Set_CamMenuProcessingOptions_Func>(out m_set_CamMenuProcessingOptions, this.sdk.m_set_CamMenuProcessingOptions);
            SetFuncFromPtr<Get_RestoreModeTimeout_Func>(out m_get_RestoreModeTimeout, this.sdk.m_get_RestoreModeTimeout);
            SetFuncFromPtr<Set_RestoreModeTimeout_Func>(out m_set_RestoreModeTimeout, this.sdk.m_set_RestoreModeTimeout);
            SetFuncFromPtr<Get_KeysOptions_Func>(out m_get_KeysOptions, this.sdk.m_get_KeysOptions);
            SetFuncFromPtr<Set_KeysOptions_Func>(out m_set_KeysOptions, this.sdk.m_set_KeysOptions);
            SetFuncFromPtr<Connect_Func>(out m_Connect, this.sdk.m_Connect);
            SetFuncFromPtr<IsConnected_Func>(out m_IsConnected, this.sdk.m_IsConnected);
            SetFuncFromPtr<SendRawMessage_Func>(out m_SendRawMessage, this.sdk.m_SendRawMessage);
            SetFuncFromPtr<DoReactMonitor_Func>(out m_DoReactMonitor, this.sdk.m_DoReactMonitor);
            SetFuncFromPtr<ShowCam_Func>(out m_ShowCam, this.sdk.m_ShowCam);
            SetFuncFromPtr<Disconnect_Func>(out m_Disconnect, this.sdk.m_Disconnect);
            SetFuncFromPtr<RemoveAllCams_Func>(out m_RemoveAllCams, this.sdk.m_RemoveAllCams);
            SetFuncFromPtr<GetCurIpSafe_Func>(out m_GetCurIpSafe, this.sdk.m_GetCurIpSafe);
            SetFuncFromPtr<SetCallBackOptions_Func>(out m_SetCallBackOptions, this.sdk.m_SetCallBackOptions);
            SetFuncFromPtr<GetCamProcessing_Func>(out m_GetCamProcessing, this.sdk.m_GetCamProcessing);
            SetFuncFromPtr<SetCamProcessing_Func>(out m_SetCamProcessing, this.sdk.m_SetCamProcessing);
            SetFuncFromPtr<SetCamSize_Func>(out m_SetCamSize, this.sdk.m_SetCamSize);
            SetFuncFromPtr<GetCurrentFrameSafe_Func>(out m_GetCurrentFrameSafe, this.sdk.m_GetCurrentFrameSafe);
            SetFuncFromPtr<GetLayoutSafe_Func>(out m_GetLayoutSafe, this.sdk.m_GetLayoutSafe);
            SetFuncFromPtr<SetCamParams_Func>(out m_SetCamParams, this.sdk.m_SetCamParams);
            SetFuncFromPtr<SetExportDir_Func>(out m_SetExportDir, this.sdk.m_SetExportDir);
            SetFuncFromPtr<GetExportDirSafe_Func>(out m_GetExportDirSafe, this.sdk.m_GetExportDirSafe);
            SetFuncFromPtr<SetParam_Func>(out m_SetParam, this.sdk.m_SetParam);
            SetFuncFromPtr<OnSize_Func>(out m_OnSize, this.sdk.m_OnSize);
            SetFuncFromPtr<RegisterReadyStateChangeHandler_Func>(out m_RegisterReadyStateChangeHandler, this.sdk.m_RegisterReadyStateChangeHandler);
            SetFuncFromPtr<RegisterOnMsgReceiveHandlerSafe_Func>(out m_RegisterOnMsgReceiveHandlerSafe, this.sdk.m_RegisterOnMsgReceiveHandlerSafe);
            SetFuncFromPtr<RegisterOnCamListChangeHandler_Func>(out m_RegisterOnCamListChangeHandler, this.sdk.m_RegisterOnCamListChangeHandler);
            SetFuncFromPtr<RegisterOnConnectStateChangedHandler_Func>(out m_RegisterOnConnectStateChangedHandler, this.sdk.m_RegisterOnConnectStateChangedHandler);
            SetFuncFromPtr<RegisterDblClickHandler_Func>(out m_RegisterDblClickHandler, this.sdk.m_RegisterDblClickHandler);
            SetFuncFromPtr<RegisterMouseDownHandler_Func>(out m_RegisterMouseDownHandler, this.sdk.m_RegisterMouseDownHandler);
            SetFuncFromPtr<RegisterOnVideoFrameHandler_Func>(out m_RegisterOnVideoFrameHandler, this.sdk.m_RegisterOnVideoFrameHandler);
            SetFuncFromPtr<RegisterMouseUpHandler_Func>(out m_RegisterMouseUpHandler, this.sdk.m_RegisterMouseUpHandler);
            SetFuncFromPtr<RegisterMouseMoveHandler_Func>(out m_RegisterMouseMoveHandler, this.sdk.m_RegisterMouseMoveHandler);
            SetFuncFromPtr<RegisterOnMonitorEventHandler_Func>(out m_RegisterOnMonitorEventHandler, this.sdk.m_RegisterOnMonitorEventHandler);
            SetFuncFromPtr<RegisterOnVideoFrameExHandlerSafe_Func>(out m_RegisterOnVideoFrameExHandlerSafe, this.sdk.m_RegisterOnVideoFrameExHandlerSafe);
            SetFuncFromPtr<RegisterOnUserTimeEnterHandler_Func>(out m_RegisterOnUserTimeEnterHandler, this.sdk.m_RegisterOnUserTimeEnterHandler);
            SetFuncFromPtr<RegisterOnCameraSetupHandler_Func>(out m_RegisterOnCameraSetupHandler, this.sdk.m_RegisterOnCameraSetupHandler);
            SetFuncFromPtr<RegisterOnLayoutSwitchedSafe_Func>(out m_RegisterOnLayoutSwitchedSafe, this.sdk.m_RegisterOnLayoutSwitchedSafe);
            SetFuncFromPtr<ReadString_Func>(out m_ReadString, this.sdk.m_ReadString);
            SetFuncFromPtr<CamMonitor_RegisterOnAddCamInfo_Func>(out m_CamMonitor_RegisterOnAddCamInfo, this.sdk.m_CamMonitor_RegisterOnAddCamInfo);
            SetFuncFromPtr<msg4c_CreateMessageW_Func>(out m_msg4c_CreateMessageW, this.sdk.m_msg4c_CreateMessageW);
            // The ANSI message creator is bound from a real pointer, and SetNopsToLastVersion does
            // not touch it. Creating a message from ANSI text therefore still works, even though
            // the ANSI text getters and setters are stubbed.
            SetFuncFromPtr<msg4c_CreateMessageA_Func>(out m_msg4c_CreateMessageA, this.sdk.m_msg4c_CreateMessageA);
            SetFuncFromPtr<msg4c_DecRef_Func>(out m_msg4c_DecRef, this.sdk.m_msg4c_DecRef);
            SetFuncFromPtr<msg4c_GetUnsafePtr_Func>(out m_msg4c_GetUnsafePtr, this.sdk.m_msg4c_GetUnsafePtr);
            SetFuncFromPtr<msg4c_CopyFrom_Func>(out m_msg4c_CopyFrom, this.sdk.m_msg4c_CopyFrom);
            SetFuncFromPtr<msg4c_MsgToString_SafeW_Func>(out m_msg4c_MsgToString_SafeW, this.sdk.m_msg4c_MsgToString_SafeW);
            SetFuncFromPtr<msg4c_ParamsToString_SafeW_Func>(out m_msg4c_ParamsToString_SafeW, this.sdk.m_msg4c_ParamsToString_SafeW);
            SetFuncFromPtr<msg4c_GetSourceType_SafeW_Func>(out m_msg4c_GetSourceType_SafeW, this.sdk.m_msg4c_GetSourceType_SafeW);
            SetFuncFromPtr<msg4c_SetSourceTypeW_Func>(out m_msg4c_SetSourceTypeW, this.sdk.m_msg4c_SetSourceTypeW);
            SetFuncFromPtr<msg4c_GetSourceId_SafeW_Func>(out m_msg4c_GetSourceId_SafeW, this.sdk.m_msg4c_GetSourceId_SafeW);
            SetFuncFromPtr<msg4c_SetSourceIdW_Func>(out m_msg4c_SetSourceIdW, this.sdk.m_msg4c_SetSourceIdW);
            SetFuncFromPtr<msg4c_GetAction_SafeW_Func>(out m_msg4c_GetAction_SafeW, this.sdk.m_msg4c_GetAction_SafeW);
            SetFuncFromPtr<msg4c_SetActionW_Func>(out m_msg4c_SetActionW, this.sdk.m_msg4c_SetActionW);
            SetFuncFromPtr<msg4c_GetParam_SafeW_Func>(out m_msg4c_GetParam_SafeW, this.sdk.m_msg4c_GetParam_SafeW);
            SetFuncFromPtr<msg4c_SetParamW_Func>(out m_msg4c_SetParamW, this.sdk.m_msg4c_SetParamW);
            SetFuncFromPtr<msg4c_StringToMsgW_Func>(out m_msg4c_StringToMsgW, this.sdk.m_msg4c_StringToMsgW);
            SetFuncFromPtr<msg4c_StringToParamsW_Func>(out m_msg4c_StringToParamsW, this.sdk.m_msg4c_StringToParamsW);
            SetFuncFromPtr<msg4c_MsgToDelimetedString_SafeW_Func>(out m_msg4c_MsgToDelimetedString_SafeW, this.sdk.m_msg4c_MsgToDelimetedString_SafeW);
            SetFuncFromPtr<msg4c_Clone_Func>(out m_msg4c_Clone, this.sdk.m_msg4c_Clone);
            SetFuncFromPtr<msg4c_CoreEvent2React_Func>(out m_msg4c_CoreEvent2React, this.sdk.m_msg4c_CoreEvent2React);
            SetFuncFromPtr<msg4c_AddRef_Func>(out m_msg4c_AddRef, this.sdk.m_msg4c_AddRef);
            SetFuncFromPtr<CamMonitor_SetSaveConfigCallbacks_Func>(out m_CamMonitor_SetSaveConfigCallbacks, this.sdk.m_CamMonitor_SetSaveConfigCallbacks);
            SetFuncFromPtr<CamMonitor_RegisterOnChangeCamInfo_Func>(out m_CamMonitor_RegisterOnChangeCamInfo, this.sdk.m_CamMonitor_RegisterOnChangeCamInfo);
            SetFuncFromPtr<CamMonitor_NeedChangeCamInfo_Func>(out m_CamMonitor_NeedChangeCamInfo, this.sdk.m_CamMonitor_NeedChangeCamInfo);
            // Runs between the W bindings and the context-menu bindings. It writes only the ANSI
            // text fields, which no other line of the constructor assigns, so moving this call
            // anywhere within the constructor would not change any binding.
            SetNopsToLastVersion(sdk.m_sdkVersion);
            // Bound after the stub step from the same table object. A zero pointer here makes the
            // constructor throw the same way as for the entries above.
            SetFuncFromPtr<Get_ContextMenuMode_Func>(out m_get_ContextMenuMode, this.sdk.m_get_ContextMenuMode);
            SetFuncFromPtr<Set_ContextMenuMode_Func>(out m_set_ContextMenuMode, this.sdk.m_set_ContextMenuMode);
            SetFuncFromPtr<ShowContextMenu_Func>(out m_ShowContextMenu, this.sdk.m_ShowContextMenu);
            SetFuncFromPtr<RegisterOnDestroyMonitorsObserver_Func>(out m_RegisterOnDestroyMonitorsObserver, this.sdk.m_RegisterOnDestroyMonitorsObserver);
            SetFuncFromPtr<UnregisterOnDestroyMonitorsObserver_Func>(out m_UnregisterOnDestroyMonitorsObserver, this.sdk.m_UnregisterOnDestroyMonitorsObserver);
            SetFuncFromPtr<HoldFrameForDispose_Func>(out m_HoldFrameForDispose, this.sdk.m_HoldFrameForDispose);
            SetFuncFromPtr<ReleaseFrameForDispose_Func>(out m_ReleaseFrameForDispose, this.sdk.m_ReleaseFrameForDispose);
        }
    
        /// <summary>
        /// Installs a throwing stub for each ANSI text getter and setter. Each anonymous delegate's
        /// parameter list must match its field's delegate type for the assignment to compile, which
        /// is why the stubs repeat signatures such as msg, buffer and size. Calling it again would
        /// overwrite any delegate a caller had put in these fields.
        /// </summary>
        void SetNopsToLastVersion(long sdkVersion)
        {
            // Because the constant is false, this test always succeeds and every stub below is
            // installed.
            if (!EnableAnsiEncodingSdkVersion)
            {
                // A caller that reaches an ANSI getter gets an exception, not an untouched
                // StringBuilder that would look like a successful empty read.
                m_msg4c_MsgToString_SafeA = delegate (long msg, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_ParamsToString_SafeA = delegate (long msg, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_GetSourceType_SafeA = delegate (long msg, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
                // Because the body only throws, it fits the delegate type whatever that type
                // returns. A null value still yields NotImplementedException, since nothing reads
                // the value first.
                m_msg4c_SetSourceTypeA = delegate (long msg, string value)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_GetSourceId_SafeA = delegate (long msg, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_SetSourceIdA = delegate (long msg, string value)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_GetAction_SafeA = delegate (long msg, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_SetActionA = delegate (long msg, string value)
                {
                    throw new NotImplementedException();
                };
                // This getter takes a parameter name ahead of the buffer, so its stub has four
                // parameters. A call with any name, such as "id", throws before the name is
                // examined.
                m_msg4c_GetParam_SafeA = delegate (long msg, string param, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_SetParamA = delegate (long msg, string param, string value)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_StringToMsgA = delegate (long msg, string value)
                {
                    throw new NotImplementedException();
                };
                m_msg4c_StringToParamsA = delegate (long msg, string value)
                {
                    throw new NotImplementedException();
                };
                // The delimited-string stub takes the two delimiters d1 and d2, then the output
                // buffer and its size. Like the other getters here, it never writes to ret.
                m_msg4c_MsgToDelimetedString_SafeA = delegate (long msg, string d1, string d2, StringBuilder ret, uint size)
                {
                    throw new NotImplementedException();
                };
            }
        }

        /// <summary>
        /// Generic helper that turns one native pointer into a delegate of the requested type and
        /// writes it through out, so call sites need no cast. Marshal.GetDelegateForFunctionPointer
        /// throws ArgumentNullException for IntPtr.Zero and ArgumentException for a generic type,
        /// so Func must be a non-generic delegate type such as Connect_Func. The helper is static
        /// and touches no instance state.
        /// </summary>
        static void SetFuncFromPtr<Func>(out Func func, IntPtr ptr)
            where Func : System.Delegate
        {
            //Converting native pointer to function delegate
            func = (Func)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(Func));
        }
    }
}
