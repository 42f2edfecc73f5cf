/*
 * Adapts an IAutonomousPosPlugin, which produces data and errors on its own, to IPosPlugin2. It
 * subscribes to both plugin events at construction and passes their arguments on through its own
 * events, while type and description queries go straight to the wrapped plugin.
 */
using ForwardContracts;
using System;
using System.Xml.XPath;
using DRAREREX.Misc;
using DRAREREX.Data;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MixForward
{
    internal class AutonomousPluginWrapper : IPosPlugin2
    {
        public event EventHandler<DataReadyEventArgs> OnDataReady;
        /// <summary>
        /// Handlers added here are discarded, so subscribers never get responses from this wrapper.
        /// </summary>
        public event EventHandler<ResponseEventArgs> OnResponse { add { } remove { } }
        public event EventHandler<PosErrorEventArgs> OnPosError;

        IAutonomousPosPlugin _plugin;
        public AutonomousPluginWrapper(IAutonomousPosPlugin plugin)
        {
            _plugin = plugin.CheckNull();
            _plugin.OnPosError += onPosError;
            _plugin.OnDataReady += onDataReady;
        }

        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            // Pushed input is not accepted: a NotImplementedException is reported through
            // OnPosError rather than thrown to the caller.
            onPosError(this, new PosErrorEventArgs(new NotImplementedException("ProcessData")));
        }
        public string GetPluginType()
        {
            return _plugin.GetPluginType();
        }
        public String GetFullDescription()
        {
            return _plugin.GetFullDescription();
        }

        void onPosError(object sender, PosErrorEventArgs e)
        { 
            this.Call(OnPosError,e);
        }
        void onDataReady(object sender, DataReadyEventArgs e)
        {            
            this.Call(OnDataReady, e);
        }
    }
}
