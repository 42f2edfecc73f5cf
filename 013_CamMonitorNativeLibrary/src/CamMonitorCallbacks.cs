/*
 * Declares the remaining native callback shapes: ready and connect states, message and camera-list
 * changes, double clicks, basic video frames, and camera info and settings exchanged as Int64
 * message handles.
 */
using System;

namespace CamMonitorNativeLibrary
{
    public delegate void CamMonitor_callback_func_ReadyStateChange(Int64 sender, Int32 state);
    public delegate void CamMonitor_callback_func_OnMsgReceive(Int64 sender, IntPtr msg);
    public delegate void CamMonitor_callback_func_OnCamListChange(Int64 sender, Int32 camId, Int32 action);
    public delegate void CamMonitor_callback_func_OnConnectStateChanged(Int64 sender, Int32 state);
    public delegate void CamMonitor_callback_func_DblClick(Int64 sender, Int32 button, Int32 shift, Int32 x, Int32 y);
    public delegate void CamMonitor_callback_func_OnVideoFrame(Int64 sender, Int32 camId, double date, Int32 fraction, IntPtr buffer, Int32 size);
    public delegate Int32 CamMonitor_callback_func_OnGotCamInfo(Int64 sender, Int64 msg);
    public delegate void CamMonitor_callback_func_SaveSettings(Int64 sender, Int64 msg);
    /// <summary>
    /// Load returns an Int64 message handle to the native side instead of receiving one, the
    /// reverse of SaveSettings.
    /// </summary>
    public delegate Int64 CamMonitor_callback_func_LoadSettings(Int64 sender);
}
