/*
 * P/Invoke declarations into user32 for sending window messages, releasing mouse capture and
 * default message handling, with the message and command codes passed to them.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.Versioning;

namespace Posviewer
{

    /// <summary>
    /// Skips the runtime's per-call code-access security stack walk for these imports.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class UnsafeNativeMethods
    {
        public const int MOUSE_MOVE = 0xF012;

        public const int WM_SYSCOMMAND = 274;

        public const int WM_VSCROLL = 277;

        public const int SB_PAGEBOTTOM = 7;

        /// <summary>
        /// This overload marshals lParam as the address of a caller-owned int, so the callee can
        /// read or write it.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, int msg, int wParam, ref int lParam);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern System.IntPtr DefWindowProc(System.IntPtr hWnd, int msg, System.IntPtr wParam, System.IntPtr lParam);
       
        [DllImport("user32", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReleaseCapture(System.IntPtr hwnd);

        [DllImportAttribute("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SendMessage(System.IntPtr hWnd, int wMsg, 
                                             System.IntPtr wParam, System.IntPtr lParam);
 
    }


}
