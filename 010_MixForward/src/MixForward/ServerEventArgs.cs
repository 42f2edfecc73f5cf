/*
 * Event payloads for servers. Every event names the client by id and display name, and data events
 * add the received bytes plus optional plugin info such as terminal or sender address.
 */
using System;
using ForwardContracts;

namespace MixForward
{
    internal class ServerEventArgs : EventArgs
    {
        public ServerEventArgs( string clientId, string clientName )
        {
            ClientId = clientId;
            ClientName = clientName;
        }

        public string ClientId   { get; private set; }
        public string ClientName { get; private set; }
    }

    internal class ServerDataEventArgs : ServerEventArgs
    {
        /// <summary>
        /// info defaults to null; only some servers fill it.
        /// </summary>
        public ServerDataEventArgs( string clientId, string clientName, byte[] data, PluginAdditionalInfo info = null)
            : base( clientId, clientName )
        {
            Data = data;
            Info = info;
        }

        public byte[] Data { get; private set; }
        public PluginAdditionalInfo Info { get; private set; }
    }
}
