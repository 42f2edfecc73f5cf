/*
 * Listens on one IPv4 TCP or UDP socket and reports incoming bytes through events. Listen binds
 * the socket and can join a multicast group. For TCP it then runs an accept loop in which each
 * accepted socket is added to m_workerSocketMap and given its own receive chain. For UDP the
 * listening socket itself gets the receive chain. Each completed receive raises OnRawDataReceived
 * and then posts the next receive, so reading a TCP client goes on until zero bytes arrive or an
 * error occurs; the UDP socket goes on receiving after either. A TCP reset raises
 * OnClientDisconnected and closes the client's socket, closed sockets are only logged, and other
 * socket errors go to OnTransportError; all handlers run on asynchronous callback threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;

namespace PosNetTransport
{
    public class NetTransportServer
    {
        public delegate void OnClientConnectedHandler(Socket soc, IPEndPoint pt);
        public delegate void OnRawDataReceivedHandler(Socket soc, byte[] values, int iRx, IPEndPoint pt);
        public delegate void OnClientDisconnectedHandler(Socket soc, IPEndPoint pt);
        public delegate void OnTransportErrorHandler(SocketException se);

        public event OnClientConnectedHandler OnClientConnected;
        public event OnRawDataReceivedHandler OnRawDataReceived;
        public event OnClientDisconnectedHandler OnClientDisconnected;
        public event OnTransportErrorHandler OnTransportError;
        
        /// <summary>
        /// Holds the state of one pending receive. A new packet is made for every receive, so the
        /// buffer passed to OnRawDataReceived is not the one the next receive fills; only the first
        /// iRx bytes are valid.
        /// </summary>
        private class SocketPacket
        {
            public Socket m_currentSocket;
            /// <summary>
            /// Starts as Any:0 and is overwritten by EndReceiveFrom with the sender of the
            /// datagram.
            /// </summary>
            public EndPoint udp_endpoint;
            public byte[] dataBuffer = new byte[8192];

            public SocketPacket(Socket socket)
            {
                m_currentSocket = socket;
            }
        }

        /// <summary>
        /// Created once on first use and shared by every receive on every socket.
        /// </summary>
        AsyncCallback pfnWorkerCallBack;
        Socket m_mainSocket;
        /// <summary>
        /// Used as a set of accepted TCP sockets; the value is always 0 and ClientCount is its
        /// size, and adds and removes are done under lock(this).
        /// </summary>
        readonly Dictionary<Socket, int> m_workerSocketMap = new Dictionary<Socket, int>();

        public int ClientCount
        {
            get
            {
                lock (this)
                {
                    return m_workerSocketMap.Count;
                }
            }
        }

        /// <summary>
        /// Closing the listening socket ends the accept loop: a pending accept completes and
        /// OnClientConnect either sees m_mainSocket null or gets ObjectDisposedException from
        /// EndAccept. Closing the worker sockets ends their receive chains the same way.
        /// </summary>
        public void Stop()
        {
            if (m_mainSocket != null)
            {
                m_mainSocket.Close();
                m_mainSocket = null;
            }
            lock (this)
            {
                foreach (KeyValuePair<Socket, int> item in m_workerSocketMap)
                {
                    item.Key.Close();
                }
                m_workerSocketMap.Clear();
            }
        }

        /// <summary>
        /// The protocol is read back from the listening socket; after Stop the socket is null, and
        /// the caught exception turns this into Unknown, which every caller treats as not UDP.
        /// </summary>
        private ProtocolType ProtocolType 
        {
            get 
            {
                try
                {
                    return m_mainSocket.ProtocolType;
                }
                catch (Exception)
                {
                    return ProtocolType.Unknown;
                }
            }
        }

        private IPAddress getIPV4Address(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return IPAddress.Any;
            if (ip.Split('.').Length != 4) throw new SocketException(10047);
            IPAddress addr;
            if (!IPAddress.TryParse(ip, out addr)) throw new SocketException(10049);
            return addr;
        }

        public bool Listen(string ip, int port, ProtocolType protocolType, IPAddress multicastIp)
        {
            try
            {
                if (protocolType == ProtocolType.Tcp)
                {
                    m_mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); 
                }
                else if (protocolType == ProtocolType.Udp)
                {
                    m_mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp); 
                }
                IPEndPoint ipLocal = new IPEndPoint(getIPV4Address(ip), port);
                m_mainSocket.Bind(ipLocal);
                // Joins the multicast group on any local interface; this has effect only for a UDP
                // socket.
                if (multicastIp != null)
                {
                    m_mainSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastIp, IPAddress.Any));
                }
                if (ProtocolType == ProtocolType.Tcp)
                {
                    // Up to 4 connections can queue while waiting to be accepted.
                    m_mainSocket.Listen(4);
                    // Only one accept is outstanding at a time; OnClientConnect posts the next one
                    // after handling the current connection.
                    m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
                }
                else
                {
                    WaitForData(m_mainSocket);
                }
                return true;
            }
            catch (SocketException se)
            {
                if (OnTransportError!=null)
                {
                    OnTransportError(se);
                }
            }
            return false;
        }

        private void OnClientConnect(IAsyncResult asyn)
        {
            // After Stop has cleared the listening socket, a late accept completion ends the loop
            // here.
            if (m_mainSocket == null) return;
            try
            {
                Socket workerSocket = m_mainSocket.EndAccept(asyn);
                IPEndPoint pt = (IPEndPoint)workerSocket.RemoteEndPoint;

                // OnClientConnected runs before the socket is added to the map, so ClientCount
                // inside the handler does not yet count this client.
                if (OnClientConnected != null) 
                {
                    OnClientConnected(workerSocket, pt);
                }
                lock (this)
                {
                    m_workerSocketMap.Add(workerSocket, 0);
                }
                // The new client's first receive is posted before the next accept, so its data is
                // read even while the loop waits for more clients.
                WaitForData(workerSocket);
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (ObjectDisposedException)
            {
                System.Diagnostics.Debugger.Log(0, "1", "\n OnClientConnection: Socket has been closed\n");
            }
            catch (SocketException se)
            {
                if (OnTransportError!=null)
                {
                    OnTransportError(se);
                }
                // Only this client failed (for example it reset its connection while being
                // accepted), so the loop goes on accepting the next ones.
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
           
        }

        private void WaitForData(Socket soc)
        {
            try
            {
                if (pfnWorkerCallBack == null)
                {
                    pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                }
                SocketPacket theSocPkt = new SocketPacket(soc);
                // UDP uses ReceiveFrom so that each datagram's sender is known; TCP reads from the
                // connected socket and takes the peer from RemoteEndPoint.
                if (ProtocolType == ProtocolType.Udp)
                {
                    EndPoint targetEp = new IPEndPoint(IPAddress.Any, 0);
                    theSocPkt.udp_endpoint = targetEp;
                    soc.BeginReceiveFrom
                        (theSocPkt.dataBuffer, 0, theSocPkt.dataBuffer.Length,
                        SocketFlags.None, ref theSocPkt.udp_endpoint, pfnWorkerCallBack, theSocPkt);
                }
                else
                {
                    soc.BeginReceive(theSocPkt.dataBuffer, 0,
                    theSocPkt.dataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, theSocPkt);
                }
            }
            catch (SocketException se)
            {
                if (OnTransportError != null)
                {
                    OnTransportError(se);
                }
            }
           
        }

        private void OnDataReceived(IAsyncResult asyn)
        {
            SocketPacket theSocPkt = (SocketPacket)asyn.AsyncState;
            try
            {
                int iRx = -1;
                IPEndPoint pt;
                if (ProtocolType == ProtocolType.Udp)
                {
                    iRx = theSocPkt.m_currentSocket.EndReceiveFrom(asyn, ref theSocPkt.udp_endpoint);
                    pt = (IPEndPoint)theSocPkt.udp_endpoint;
                }
                else
                {
                    iRx = theSocPkt.m_currentSocket.EndReceive(asyn);
                    pt = (IPEndPoint)theSocPkt.m_currentSocket.RemoteEndPoint;
                }
                // Zero bytes means the TCP peer closed the connection; turning it into error 10054
                // reuses the reset handling below. For UDP an empty datagram takes the same path,
                // and the catch posts the next receive on the listening socket.
                if (iRx > 0)
                {
                    if (OnRawDataReceived != null) 
                    {
                        OnRawDataReceived(theSocPkt.m_currentSocket, theSocPkt.dataBuffer, iRx, pt);
                    }
                    // The next receive is posted only after the handler returns, so one socket's
                    // data is delivered in order, one callback at a time.
                    WaitForData(theSocPkt.m_currentSocket);
                }
                else
                {
                    throw new SocketException(10054);
                }
            }
            catch (ObjectDisposedException)
            {
                System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Socket has been closed\n");
            }
            catch (SocketException se)
            {
                if (se.ErrorCode == 10054) // Error code for Connection reset by peer
                {
                    if (ProtocolType == ProtocolType.Tcp)
                    {
                        IPEndPoint pt = (IPEndPoint)theSocPkt.m_currentSocket.RemoteEndPoint;
                        if (OnClientDisconnected != null)
                        {
                            OnClientDisconnected(theSocPkt.m_currentSocket, pt);
                        }
                        // The ContainsKey check makes a second removal of the same socket
                        // harmless.
                        lock (this)
                        {
                            if (m_workerSocketMap.ContainsKey(theSocPkt.m_currentSocket))
                            {
                                m_workerSocketMap.Remove(theSocPkt.m_currentSocket);
                            }
                        }
                        theSocPkt.m_currentSocket.Close();
                    }
                }
                else
                {
                    if (OnTransportError != null)
                    {
                        OnTransportError(se);
                    }
                }
                // One listening socket serves every UDP sender: an empty datagram or a failed
                // receive ends nothing, so the next receive is posted.
                if (ProtocolType == ProtocolType.Udp)
                {
                    WaitForData(theSocPkt.m_currentSocket);
                }
            }
        }
    }
}
