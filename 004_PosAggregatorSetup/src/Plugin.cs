/*
 * Hosts the settings control as a plugin panel. OnPanelLoad parses the parameter string into a
 * message and feeds its days value and its SERVER and SLAVE lists to the control. OnPanelSave
 * writes the edited servers and days back into that same message and serializes it, so other
 * parameters survive the round trip. OnPanelLoad must run first, because OnPanelSave uses the
 * message it stores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAREREX.AppSetting;
using DRAREREX.Misc;
using MdlContracts;

namespace PosAggregatorSetup
{
    public class Plugin : IMdlPlugin
    {
        private readonly MdlSetupUserCtrl _control;
        private bool _disposed;
        private Msg _msg;

        // ReSharper disable once InconsistentNaming
        private static readonly Point DEFAULT_LOCATION = new Point(0, 90);

        public Plugin()
        {
            ProductArch.InitRoot();
            Application.EnableVisualStyles();
            _control = new MdlSetupUserCtrl();
            _control.Location = DEFAULT_LOCATION;
        }

        private const string DAYS = "days";

        public void OnPanelLoad(string parameters)
        {
            _msg = new Msg(parameters);
            _control.Days = _msg.GetParamAsInt32(DAYS);
            _control.Initialize(_msg.GetUnion("SERVER"), _msg.GetUnion("SLAVE"));
        }

        public string OnPanelSave()
        {
            _msg.SetUnion("SERVER", _control.GetServers());
            _msg.SetParamInt(DAYS, _control.Days);
            return _msg.ToString();
        }

        public Control GetControl()
        {
            return _control;
        }

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void dispose(bool disposing)
        {
            // The _disposed guard makes repeated calls dispose the control only once.
            if (!_disposed)
            {
                if (disposing)
                {
                    _control.Dispose();
                }

                _disposed = true;
            }
        }
    }
}
