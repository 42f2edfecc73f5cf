/*
 * Wraps a NetTransportServer that listens on TCP or UDP and turns its callbacks into server events
 * keyed by a client id of the form "address:port". Connected sockets are kept under that id so
 * Send can reply asynchronously to one client, and they are dropped on disconnect. Received data
 * is copied out of the transport buffer before it is raised, and transport socket errors become
 * OnError.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Net.Sockets;

using PosNetTransport;

using DRAREREX.Misc;
using ForwardContracts;


namespace MixForward
{
    /// <summary>
    /// Class representing net server
    /// </summary>
    internal class NetServer : IServer, IErrorReporter
    {
        private NetTransportServer _server = new NetTransportServer();

        private int _port;
        private string _ip;
        private System.Net.Sockets.ProtocolType _protocolType;

        /// <summary>
        /// Passed to Listen; the factory sets it only for UDP with multicast enabled and leaves it
        /// null otherwise.
        /// </summary>
        private System.Net.IPAddress _multicastIp;

        /// <summary>
        /// Net server constructor
        /// </summary>
        /// <param name="port">Port number</param>
        /// <param name="protocolType">Protocol type</param>
        public NetServer(string ip, int port, System.Net.Sockets.ProtocolType protocolType, System.Net.IPAddress multicastIp )
        {
            _ip = ip;
            _port = port;
            _protocolType = protocolType;
            _multicastIp = multicastIp;

            _server.OnClientConnected += onClientConnected;
            _server.OnClientDisconnected += onClientDisconnected;
            _server.OnRawDataReceived += onDataReceived;
            _server.OnTransportError += onError;
        }

        public event EventHandler<ServerEventArgs> OnClientConnected;
        public event EventHandler<ServerEventArgs> OnClientDisconnected;
        public event EventHandler<ServerDataEventArgs> OnDataReceived;
        public event ContainingEventHandler<Exception> OnError;

        /// <summary>
        /// Get name of the server
        /// </summary>
        public string Name
        {
            get { return string.Format("'{0}' server at address {1}:{2}", _protocolType == ProtocolType.Tcp ? "TCP" : "UDP", _ip, _port); }
        }

        /// <summary>
        /// Start the server
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            return _server.Listen(_ip, _port, _protocolType, _multicastIp);
        }


        /// <summary>
        /// Stop the server
        /// </summary>
        public void Stop()
        {
            _server.Stop();
        }

        /// <summary>
        /// Filled and emptied by the connect and disconnect callbacks; a client that never raised a
        /// connect callback has no entry, so Send returns false for it.
        /// </summary>
        private Dictionary<string, Socket> _sockets = new Dictionary<string, Socket>();

        public bool Send(string clientId, byte[] data)
        {
            try
            {
                Socket socket;
                // An unknown client id returns false without raising OnError.
                if ( _sockets.TryGetValue( clientId, out socket ) )
                {
                    SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                    args.SetBuffer(data, 0, data.Length);
                    args.Completed += socketSendCompleted;
                    // True means the send was started, not that it completed; the completion
                    // handler then checks the result and clears the buffer. A send that completed
                    // at once raises no Completed, so the handler is called here.
                    if (!socket.SendAsync(args))
                    {
                        socketSendCompleted(socket, args);
                    }
                    
                    return true;
                }
            }
            catch(Exception ex)
            {
                onError(ex);
            }
            return false;
        }

        private void socketSendCompleted(object sender, SocketAsyncEventArgs socketAsyncEventArgs)
        {
            if (socketAsyncEventArgs.SocketError != SocketError.Success)
            {
                onError(new SocketException((int)socketAsyncEventArgs.SocketError));
            }
            // Drops the reference to the caller's data array once the send completes.
            socketAsyncEventArgs.SetBuffer(null, 0, 0);
            socketAsyncEventArgs.Dispose();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Stop();
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }


        private void onClientConnected(Socket socket, IPEndPoint pt)
        {
            string clientId = getClientId( pt );
            _sockets[ clientId ] = socket;
            CSU.Call(this, OnClientConnected, new ServerEventArgs( clientId, clientId ));
        }
        private void onClientDisconnected(Socket socket, IPEndPoint pt)
        {
            string clientId = getClientId( pt );
            _sockets.Remove( clientId );
            CSU.Call(this, OnClientDisconnected, new ServerEventArgs( clientId, clientId ));
        }

        private void onDataReceived(Socket socket, byte[] buffer, int length, IPEndPoint pt)
        {
            try
            {
                string clientId = getClientId( pt );
                byte[] data = new byte[length];
                // Copies only the first length bytes because the transport buffer can be larger
                // than the data. Example: a length of 5 in a 4096-byte buffer gives a 5-byte
                // array.
                Array.Copy(buffer, data, length);
                // The sender's address is attached so translators can tell clients apart.
                CSU.Call(this, OnDataReceived, new ServerDataEventArgs( clientId, clientId, data, new PluginAdditionalInfo { Address = pt.Address }));
            }
            catch ( Exception ex )
            {
                onError( ex );
            }
        }
        
        private void onError(SocketException ex)
        {
            onError((Exception)ex);
        }

        private void onError(Exception ex)
        {
            CSU.Call(this, OnError, ex);
        }

        private string getClientId( IPEndPoint pt )
        {
            if ( pt == null )
            {
                return string.Empty;
            }
            return string.Format( "{0}:{1}", pt.Address, pt.Port );
        }
    }
}
