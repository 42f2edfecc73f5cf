/*
 * Declares delegate shapes for the native message functions on an Int64 message handle. Getters
 * fill a caller-sized StringBuilder, setters and parsers take strings, and further calls cover
 * creation, cloning and reference counts. Most come in pairs, an A form marshaling strings as ANSI
 * BSTRs (its getters' buffers as ANSI pointers) and a W form as UTF-16 pointers. The last group
 * holds monitor-level calls for frame disposal and destroy observers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CamMonitorNativeLibrary
{
    // With args as out
    public delegate Int32 msg4c_GetSourceType_SafeA_Func(Int64 msg, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue,
                            UInt32 stringSize);
    public delegate Int32 msg4c_GetSourceId_SafeA_Func(Int64 msg, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, 
                            UInt32 stringSize);
    public delegate Int32 msg4c_GetAction_SafeA_Func(Int64 msg, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue,
                            UInt32 stringSize);

    /// <summary>
    /// W getters pass retValue as a UTF-16 buffer of Capacity plus one characters and read back up
    /// to the first null, so stringSize should stay within retValue.Capacity, as with new
    /// StringBuilder(128) and 128.
    /// </summary>
    public delegate Int32 msg4c_GetSourceType_SafeW_Func(Int64 msg,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue, 
                            UInt32 stringSize);
    public delegate Int32 msg4c_GetSourceId_SafeW_Func(Int64 msg,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue, 
                            UInt32 stringSize);
    public delegate Int32 msg4c_GetAction_SafeW_Func(Int64 msg,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue, 
                            UInt32 stringSize);

    // msg4c_GetParam_SafeA args as out
    public delegate Int32 msg4c_GetParam_SafeA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string param,
                            [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, UInt32 stringSize);
    /// <summary>
    /// param is the parameter name going in; its value comes back in retValue under the same size
    /// rule.
    /// </summary>
    public delegate Int32 msg4c_GetParam_SafeW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string param,
                            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue, UInt32 stringSize);

    // msg4c_MsgToDelimetedString_SafeA args as out
    public delegate Int32 msg4c_MsgToDelimetedString_SafeA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string delimeter1,
                            [MarshalAs(UnmanagedType.AnsiBStr)] string delimeter2, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, 
                            UInt32 stringSize);
    /// <summary>
    /// delimeter1 and delimeter2 go in as UTF-16 strings, a null one as a null pointer, while the
    /// text comes back in retValue.
    /// </summary>
    public delegate Int32 msg4c_MsgToDelimetedString_SafeW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string delimeter1,
                            [MarshalAs(UnmanagedType.LPWStr)] string delimeter2, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue,
                            UInt32 stringSize);

    // msg4c_MsgToString_SafeA arg as out
    public delegate Int32 msg4c_MsgToString_SafeA_Func(Int64 msg,[MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue,
                            UInt32 stringSize);
    public delegate Int32 msg4c_MsgToString_SafeW_Func(Int64 msg,[MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue, 
                            UInt32 stringSize);

    // msg4c_ParamsToString_SafeA arg as out
    public delegate Int32 msg4c_ParamsToString_SafeA_Func(Int64 msg, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue,
                            UInt32 stringSize);
    public delegate Int32 msg4c_ParamsToString_SafeW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder retValue,
                            UInt32 stringSize);

    // Other (standart)
    public delegate Int64 msg4c_CoreEvent2React_Func(Int64 msg);
    /// <summary>
    /// ptr is passed by value, so the native side can write through it but cannot change which
    /// pointer the caller holds.
    /// </summary>
    public delegate Int32 msg4c_GetUnsafePtr_Func(Int64 msg, IntPtr ptr);
    public delegate Int32 msg4c_AddRef_Func(Int64 msg); //math int
    /// <summary>
    /// Clone hands back a new Int64 handle, while CopyFrom takes an existing msg and an IntPtr and
    /// returns only an Int32.
    /// </summary>
    public delegate Int64 msg4c_Clone_Func(Int64 msg); //math int
    public delegate Int32 msg4c_CopyFrom_Func(Int64 msg, IntPtr ptr);
    public delegate Int32 msg4c_DecRef_Func(Int64 msg); //math int

    // msg4c_SetSourceTypeA args as in
    public delegate Int32 msg4c_SetSourceTypeA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string value);
    /// <summary>
    /// In the A setters value goes as an ANSI BSTR, a length-prefixed single-byte copy made for the
    /// call and freed after it, so characters outside the system code page can be lost; the W
    /// setters pass UTF-16 and keep them.
    /// </summary>
    public delegate Int32 msg4c_SetSourceTypeW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string value);

    // msg4c_SetSourceIdA args as in
    public delegate Int32 msg4c_SetSourceIdA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string value);
    public delegate Int32 msg4c_SetSourceIdW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string value);

    // msg4c_SetActionA args as in
    public delegate Int32 msg4c_SetActionA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string value);
    public delegate Int32 msg4c_SetActionW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string value);

    // msg4c_SetParamA args as in
    public delegate Int32 msg4c_SetParamA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string param,
                                                [MarshalAs(UnmanagedType.AnsiBStr)] string value);
    /// <summary>
    /// Both param and value follow the setter rule above, with one marshaled string each.
    /// </summary>
    public delegate Int32 msg4c_SetParamW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string param,
                                                [MarshalAs(UnmanagedType.LPWStr)] string value);

    // msg4c_StringToMsgA args as in
    public delegate Int32 msg4c_StringToMsgA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string str);
    public delegate Int32 msg4c_StringToMsgW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string str);

    // msg4c_StringToParamsA args as in
    public delegate Int32 msg4c_StringToParamsA_Func(Int64 msg, [MarshalAs(UnmanagedType.AnsiBStr)] string str);
    public delegate Int32 msg4c_StringToParamsW_Func(Int64 msg, [MarshalAs(UnmanagedType.LPWStr)] string str);

    // msg4c_CreateMessage
    public delegate Int64 msg4c_CreateMessageA_Func(Int32 objectType, [MarshalAs(UnmanagedType.AnsiBStr)] string sourceType,
                            [MarshalAs(UnmanagedType.AnsiBStr)] string sourceId, [MarshalAs(UnmanagedType.AnsiBStr)] string action);
    /// <summary>
    /// Returns an Int64 handle that the other msg4c functions take as msg; objectType is a plain
    /// Int32 chosen by the caller.
    /// </summary>
    public delegate Int64 msg4c_CreateMessageW_Func(Int32 objectType, [MarshalAs(UnmanagedType.LPWStr)] string sourceType,
                            [MarshalAs(UnmanagedType.LPWStr)] string sourceId, [MarshalAs(UnmanagedType.LPWStr)] string action);

    // Other
    public delegate void HoldFrameForDispose_Func(Int64 camMonitor);
    public delegate void ReleaseFrameForDispose_Func(Int64 camMonitor);
    /// <summary>
    /// Returns the Int64 observer id that UnregisterOnDestroyMonitorsObserver_Func takes; both
    /// callbacks are marshaled as function pointers and must stay referenced until that unregister
    /// call.
    /// </summary>
    public delegate Int64 RegisterOnDestroyMonitorsObserver_Func(CamMonitor_callback_func_OnStartDestroyMonitor startDestroyCallback,
                                                                    CamMonitor_callback_func_OnMonitorDestroyed destroyedCallback);
    public delegate void UnregisterOnDestroyMonitorsObserver_Func(Int64 uniqueObserverUid);
}
