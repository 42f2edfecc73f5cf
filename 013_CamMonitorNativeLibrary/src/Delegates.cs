/*
 * Declares a context-menu delegate taking a monitor handle, and bit flags for callback options.
 */
using System;

namespace CamMonitorNativeLibrary
{
    // Some delegates
    public delegate void ShowContextMenu_Func(Int64 camMonitor);

    /// <summary>
    /// Nonzero values are distinct bits that combine with OR, so WithVideoFrame |
    /// WithInformationLayout is 5, while WithoutVideoFrame, being zero, adds nothing.
    /// </summary>
    public static class CallbackOptions
    {
        public const Int32 WithoutVideoFrame = 0;
        public const Int32 WithVideoFrame = 1;
        public const Int32 WithExtendedParams = 2;
        public const Int32 WithInformationLayout = 4;
        public const Int32 WithCompressedData = 8;
        public const Int32 WithoutDecode = 16;
        public const Int32 WithoutImage = 32;
    }
}
