/*
 * Declares the mouse-down, mouse-move and mouse-up callback shapes, each reporting the sender
 * handle, the button, the shift state and the x, y coordinates.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CamMonitorNativeLibrary
{
    // Events
    public delegate void CamMonitor_callback_func_MouseDown(Int64 sender, Int32 button, Int32 shift, Int32 x, Int32 y);
    public delegate void CamMonitor_callback_func_MouseMove(Int64 sender, Int32 button, Int32 shift, Int32 x, Int32 y);
    public delegate void CamMonitor_callback_func_MouseUp(Int64 sender, Int32 button, Int32 shift, Int32 x, Int32 y);
}
