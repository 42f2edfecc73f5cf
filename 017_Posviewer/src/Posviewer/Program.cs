/*
 * Starts the main form on an STA thread, but returns at once, with no UI, when another instance of
 * the application is already running.
 */
using DRAREREX.Misc;
using System;
using System.Windows.Forms;

namespace Posviewer
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (SingleAppInstance.AlreadyExists)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run( new PosMainForm() );
         
        }
    }
}
