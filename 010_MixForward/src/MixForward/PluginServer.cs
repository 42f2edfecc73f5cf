/*
 * Exposes a self-contained plugin, which handles its own input, as a server. The constructor loads
 * the plugin by ProtocolName and wires its connect, disconnect and error events to this server's
 * events. It then passes the plugin the settings XML that matches its type. OnDataReceived
 * discards subscribers. CreatePlugin instead wraps the same plugin instance as the IPosPlugin2
 * that produces documents.
 */
using System;

using DRAREREX.Misc;
using ForwardContracts;

namespace MixForward
{
    internal class PluginServer : IServer, IErrorReporter
    {
        private IAutonomousPosPlugin _plugin;

        public event EventHandler<ServerEventArgs> OnClientConnected;
        public event EventHandler<ServerEventArgs> OnClientDisconnected;
        public event EventHandler<ServerDataEventArgs> OnDataReceived
        {
            add { }
            remove { }
        }
        public event ContainingEventHandler<Exception> OnError;


        public PluginServer( MixForwardConfig config )
        {
            // A loaded translator that is not an IAutonomousPosPlugin becomes null through as, and
            // construction fails below.
            _plugin = PluginLoader.Instance.GetPosTranslator( config.ProtocolName ) as IAutonomousPosPlugin;

            if ( _plugin == null )
            {
                throw new Exception( string.Format( "Cannot create server. Autonomous plugin type: {0}", config.ProtocolName ) );
            }

            _plugin.OnConnected += onConnected;
            _plugin.OnDisconnected += onDisconnected;
            _plugin.OnPosError += onError;

            // Setup runs only when PluginSettings is present; a false result aborts construction
            // and includes the plugin's message.
            if (config.PluginSettings != null)
            {
                string errorMessage = String.Empty;
                if (!_plugin.Setup(getPluginServerSettings(config.PluginSettings), config.PrivateLog, ref errorMessage))
                {
                    throw new Exception(string.Format("Error setup plugin. Autonomous plugin type: {0}, errorMessage: {1}", config.ProtocolName, errorMessage));
                }
            }
        }

        /// <summary>
        /// Chooses the settings section by the plugin's own type string, and unknown types get an
        /// empty string. When the matching section is null, OuterXml throws NullReferenceException.
        /// </summary>
        private string getPluginServerSettings(PluginSettings plSettings)
        {
            switch (_plugin.GetPluginType())
            {
                case "IikoREST":
                    return plSettings.IIKOSettings.OuterXml;
                case "SecurOS":
                    return plSettings.SecurOSSettings.OuterXml;
                case "OFDPlatform":
                    return plSettings.OFDSettings.OuterXml;
                case "SelvaVel":
                    return plSettings.GALLEDEXSettings.OuterXml;
                case "LogisticsSystemPlugin":
                    return plSettings.LogisticsSystemSettings.OuterXml;
                default:
                    return String.Empty;
            }
        }

        #region IServer implementation
        public string Name {
            get { return string.Format("{0} server", _plugin.GetPluginType()); }
        }
        public override string ToString()
        {
            return Name;
        }
        public bool Start()
        {
            return _plugin.Start();
        }
        public void Stop()
        {
            _plugin.Stop();
        }
        public bool Send( string clientId, byte[] data )
        {
            onError( new NotImplementedException( "Send operation is not implemented" ) );
            return false;
        }
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            _plugin.Dispose();
        }
        #endregion

        /// <summary>
        /// Every call returns a new wrapper around the one shared plugin instance.
        /// </summary>
        public IPosPlugin2 CreatePlugin()
        {
            return new AutonomousPluginWrapper( _plugin );
        }

        private void onConnected(object sender, EventArgs e)
        {
            CSU.Call(this, OnClientConnected, new ServerEventArgs( _plugin.GetPluginType(), _plugin.GetPluginType() ));
        }
        private void onDisconnected(object sender, EventArgs e)
        {
            CSU.Call(this, OnClientDisconnected, new ServerEventArgs( _plugin.GetPluginType(), _plugin.GetPluginType() ));
        }
        /// <summary>
        /// Unwraps the plugin's PosErrorEventArgs so OnError carries the exception itself.
        /// </summary>
        private void onError(object sender, PosErrorEventArgs e)
        {
            onError(e.Data);
        }
        private void onError( Exception ex )
        {
            CSU.Call(this, OnError, ex);
        }
    }
}
