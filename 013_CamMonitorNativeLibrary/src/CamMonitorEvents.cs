/*
 * Declares native callback shapes for monitor events, extended video frames with file, frame and
 * subtitle details, user time entry, camera setup, layout switches and the two stages of monitor
 * destruction.
 */
using System;
using System.Runtime.InteropServices;

namespace CamMonitorNativeLibrary
{
    public delegate void CamMonitor_callback_func_MonitorEvent(Int64 sender, Int32 eventType, Int32 param1, Int32 param2);
    public delegate void CamMonitor_callback_func_OnVideoFrameEx(Int64 sender, Int32 camId, double date, Int32 fraction, Int32 milliseconds, [MarshalAs(UnmanagedType.LPWStr)] String filename, Int32 frameNumber, Int32 totalFrames,
        [MarshalAs(UnmanagedType.LPWStr)] String subtitles, IntPtr buffer, Int32 size);
    public delegate void CamMonitor_callback_func_OnUserTimeEnter(Int64 sender, Int32 camId, double date);
    public delegate void CamMonitor_callback_func_OnCameraSetup(Int64 sender, Int32 camId, IntPtr canSetup);
    public delegate void CamMonitor_callback_func_OnLayoutSwitched(Int64 sender, IntPtr msg);
    /// <summary>
    /// Both destroy stages carry the same pair of Int64 values, so a handler can match the start
    /// and the end of one monitor's destruction.
    /// </summary>
    public delegate void CamMonitor_callback_func_OnStartDestroyMonitor(Int64 uniqueMonitorId, Int64 camMonitorImpl);
    public delegate void CamMonitor_callback_func_OnMonitorDestroyed(Int64 uniqueMonitorId, Int64 camMonitorImpl);
}
