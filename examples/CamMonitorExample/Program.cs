/*
 * Example of CamMonitorControl: puts the control on a form, connects it to the address given on
 * the command line once the form is shown, and prints the connect state and the camera list the
 * control reports. It closes when the list is complete (or after 10 s) and prints whether the
 * control is connected and to which address.
 */
using System;
using System.Windows.Forms;
using CamMonitorNativeLibrary;

namespace CamMonitorExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: mono CamMonitorExample.exe <address>");
                return 1;
            }
            var form = new Form { Text = "CamMonitorExample", Width = 640, Height = 480 };
            var monitor = new CamMonitorControl { Dock = DockStyle.Fill };
            form.Controls.Add(monitor);
            monitor.OnConnectStateChanged += (s, e) => Console.WriteLine("connect state: " + e.state);
            monitor.OnCamListChange += (s, e) =>
            {
                if (e.camId != -1)
                {
                    Console.WriteLine("camera: " + e.camId);
                    return;
                }
                Console.WriteLine("camera list complete");
                form.Close();
            };
            form.Shown += (s, e) => monitor.Connect(args[0], string.Empty, string.Empty, string.Empty, string.Empty);
            form.FormClosing += (s, e) => Console.WriteLine("connected: " + monitor.IsConnected() + ", address: " + monitor.GetCurIp());
            var timeout = new Timer { Interval = 10000 };
            timeout.Tick += (s, e) => form.Close();
            timeout.Start();
            Application.Run(form);
            return 0;
        }
    }
}
