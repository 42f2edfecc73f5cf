/*
 * Runs one TcpClientSimple per configured address, each given its target, a message, an interval
 * and a terminal id. All of their events are funnelled into this object's events with this object
 * as sender. Start and Stop act on every client in list order.
 */
using System.Collections.Generic;
using System.Net;
using System;
using DRAREREX.Misc;

namespace MixForward.Server
{
    class TcpClients : IServer, IErrorReporter
    {
        private List<TcpClientSimple> _clients = new List<TcpClientSimple>();

        public TcpClients(TcpClientsSettings settings)
        {
            foreach (var addr in settings.Addresses)
            {
                // IPAddress.Parse throws FormatException on a malformed address, which fails
                // construction of the whole set.
                var client = new TcpClientSimple(IPAddress.Parse(addr.IpAddress), addr.Port, addr.Message, addr.Interval, addr.IdTerminal);
                client.OnClientConnected += (s, args) => CSU.Call(this, OnClientConnected, args);
                client.OnClientDisconnected += (s, args) =>  CSU.Call(this, OnClientDisconnected, args);
                client.OnDataReceived += (s, args) => CSU.Call(this, OnDataReceived, args);
                // Unwraps the error payload so OnError carries the exception itself.
                client.OnError += (s, args) => CSU.Call(this, OnError, args.Data);

                _clients.Add(client);
            }
        }

        #region IServer Members

        public string Name
        {
            get { return "Tcpip clients"; }
        }

        public bool Start()
        {
            _clients.ForEach(o => o.Start());
            return true;
        }

        public void Stop()
        {
            _clients.ForEach(o => o.Stop());
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Stop();
        }

        #endregion

        public bool Send(string clientId, byte[] data)
        {
            // Sending through this server always throws NotImplementedException.
            throw new NotImplementedException();
        }

        public event EventHandler<ServerEventArgs> OnClientConnected;
        public event EventHandler<ServerEventArgs> OnClientDisconnected;
        public event EventHandler<ServerDataEventArgs> OnDataReceived;

        public event ContainingEventHandler<Exception> OnError;
    }
}
