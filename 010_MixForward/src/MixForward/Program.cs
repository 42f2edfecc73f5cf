/*
 * Starts the Windows Forms message loop with MainForm minimized and hidden from the taskbar, so
 * the application runs in the background.
 */
using System;
using System.Windows.Forms;

namespace MixForward
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault( false );
            Application.Run( new MainForm { WindowState = FormWindowState.Minimized, ShowInTaskbar = false } );
        }
    }
}
