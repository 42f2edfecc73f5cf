/*
 * Example host of the PosAggregatorSetup panel, doing the host's part and no more: loads the
 * plug-in from PosAggregatorSetup.dll beside this program, hands OnPanelLoad a message holding two
 * slaves and a stored server row for one of them, shows GetControl() in a form and, when the form
 * closes, prints the text OnPanelSave() gives back. An optional argument closes the form after that
 * many seconds (for an unattended run under Xvfb).
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAREREX.Misc;
using MdlContracts;

namespace PosAggregatorSetupExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PosAggregatorSetup.dll"));
            Type type = assembly.GetTypes().First(t => typeof(IMdlPlugin).IsAssignableFrom(t));

            using (IMdlPlugin plugin = (IMdlPlugin)Activator.CreateInstance(type))
            {
                Msg server = new Msg("SERVER", "0", "SETUP");
                server.SetParam("slave", "POS-1");
                server.SetParam("connectionstring", @"Provider=SQLOLEDB.1;Data Source=127.0.0.1\SQLEXPRESS;Initial Catalog=pos;User ID=pos;Password=secret");
                server.SetParam("user", "pos");
                server.SetParam("password", "secret");
                server.SetParam("timeout", 500);
                server.SetParam("active", true);
                server.SetParam("guid", new Guid("6f1c2d3e-4b5a-4c6d-8e7f-0a1b2c3d4e5f"));
                server.SetParam("flags", 0);

                Msg panel = new Msg("POS_AGGREGATOR", "1", "SETUP");
                panel.SetParam("days", 30);
                panel.SetUnion("SLAVE", new[] { slave("POS-2"), slave("POS-1") });
                panel.SetUnion("SERVER", new[] { server });
                plugin.OnPanelLoad(panel.ToString());

                Control control = plugin.GetControl();
                Form form = new Form { Text = "PosAggregatorSetup", ClientSize = new Size(control.Right, control.Bottom) };
                form.Controls.Add(control);
                form.FormClosing += delegate { Console.WriteLine(plugin.OnPanelSave()); };
                if (args.Length > 0)
                {
                    Timer timer = new Timer { Interval = int.Parse(args[0]) * 1000 };
                    timer.Tick += delegate { form.Close(); };
                    timer.Start();
                }

                Application.Run(form);
            }
        }

        private static Msg slave(string id)
        {
            Msg msg = new Msg("SLAVE", id, "SETUP");
            msg.SetParam("id", id);
            return msg;
        }
    }
}
