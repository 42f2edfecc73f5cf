/*
 * Declares the managed event handler signatures that mirror the native callbacks. Each takes an
 * object sender and an argument object of a matching _DCamMonitorEvents type in place of the
 * native Int64 handle and raw values. Two handlers return values: OnGotCamInfo returns Int32, and
 * OnLoadSettings returns Int64 with no argument object, matching the return types of the native
 * OnGotCamInfo and LoadSettings callbacks.
 */
using System;

namespace CamMonitorNativeLibrary
{
    // Managed event handlers
    public delegate void _DCamMonitorEvents_DblClickEventHandler(object sender, _DCamMonitorEvents_DblClickEvent e);
    public delegate void _DCamMonitorEvents_MouseDownEventHandler(object sender, _DCamMonitorEvents_MouseDownEvent e);
    public delegate void _DCamMonitorEvents_MouseMoveEventHandler(object sender, _DCamMonitorEvents_MouseMoveEvent e);
    public delegate void _DCamMonitorEvents_MouseUpEventHandler(object sender, _DCamMonitorEvents_MouseUpEvent e);
    public delegate void _DCamMonitorEvents_OnCamListChangeEventHandler(object sender, _DCamMonitorEvents_OnCamListChangeEvent e);
    public delegate void _DCamMonitorEvents_OnCameraSetupEventHandler(object sender, _DCamMonitorEvents_OnCameraSetupEvent e);
    public delegate void _DCamMonitorEvents_OnConnectStateChangedEventHandler(object sender, _DCamMonitorEvents_OnConnectStateChangedEvent e);
    /// <summary>
    /// Invoking a multicast handler that returns a value yields only the last attached method's
    /// result, so with several subscribers only one answer counts here and in OnLoadSettings.
    /// </summary>
    public delegate Int32 _DCamMonitorEvents_OnGotCamInfoEventHandler(object sender, _DCamMonitorEvents_OnGotCamInfo e);
    public delegate void _DCamMonitorEvents_OnLayoutSwitchedEventHandler(object sender, _DCamMonitorEvents_OnLayoutSwitchedEvent e);
    public delegate Int64 _DCamMonitorEvents_OnLoadSettingsEventHandler(object sender);
    public delegate void _DCamMonitorEvents_OnMonitorDestroyedHandler(object sender, _DCamMonitorEvents_OnMonitorDestroy e);
    public delegate void _DCamMonitorEvents_OnMonitorEventEventHandler(object sender, _DCamMonitorEvents_OnMonitorEventEvent e);
    public delegate void _DCamMonitorEvents_OnMsgReceiveEventHandler(object sender, _DCamMonitorEvents_OnMsgReceiveEvent e);
    public delegate void _DCamMonitorEvents_OnMsgReceiveExEventHandler(object sender, _DCamMonitorEvents_OnMsgReceiveExEvent e);
    public delegate void _DCamMonitorEvents_OnSaveSettingsEventHandler(object sender, _DCamMonitorEvents_OnSaveSettingsEvent e);
    /// <summary>
    /// Uses the same argument type as the destroyed handler, so one method can serve both destroy
    /// stages.
    /// </summary>
    public delegate void _DCamMonitorEvents_OnStartDestroyMonitorHandler(object sender, _DCamMonitorEvents_OnMonitorDestroy e);
    public delegate void _DCamMonitorEvents_OnUserTimeEnterEventHandler(object sender, _DCamMonitorEvents_OnUserTimeEnterEvent e);
    public delegate void _DCamMonitorEvents_OnVideoFrameEventHandler(object sender, _DCamMonitorEvents_OnVideoFrameEvent e);
    public delegate void _DCamMonitorEvents_OnVideoFrameExEventHandler(object sender, _DCamMonitorEvents_OnVideoFrameExEvent e);
    public delegate void _DCamMonitorEvents_ReadyStateChangeEventHandler(object sender, _DCamMonitorEvents_ReadyStateChangeEvent e);
}
