/*
 * Keeps one outgoing ClientSocket per distinct ip and port and routes byte messages to them by
 * terminal id. Add creates a socket the first time an address is seen, starts it connecting, and
 * registers the terminal id on it. Several ids can share one socket, and one id can reach several
 * sockets. Send writes to every socket that accepts the id and reports failures through
 * OnSendError. Socket connection events are raised again from the pool with the same arguments,
 * and PingTime is pushed to every socket, whether created before or after it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace PosNetTransport
{
    public class ClientSocketPool
    {
        /// <summary>
        /// Dictionary key whose identity is the text "ip:port". Two keys with the same text find
        /// the same socket, while the same address written differently creates a second entry;
        /// Equals compares the hash codes of that text.
        /// </summary>
        private class ConnectInfo
        {
            public int port { get; set; }
            public string ip { get; set; }

            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ConnectInfo)) return false;
                return this.GetHashCode() == obj.GetHashCode();
            }

            public override string ToString()
            {
                return ip + ":" + port;
            }
        }

        private readonly Dictionary<ConnectInfo, ClientSocket> m_socks = new Dictionary<ConnectInfo, ClientSocket>();

        /// <summary>
        /// Interval in seconds. Setting it updates the sockets created so far, and getSocket passes
        /// it on to every socket created later.
        /// </summary>
        private int _pingTime = 0;
        public int PingTime
        {
            get
            {
                return _pingTime;
            }
            set
            {
                _pingTime = value;
                foreach (ClientSocket item in m_socks.Values)
                {
                    // ClientSocket converts seconds to milliseconds, so 30 becomes 30000 ms.
                    item.PingTime = _pingTime;
                }
            }
        }

        /// <summary>
        /// Returns the existing socket for the address or makes a new one. Events are attached
        /// before AsynConnect so that the first OnBeginConnect from the connect thread is not
        /// missed. An invalid ip makes the ClientSocket constructor throw before anything is
        /// stored.
        /// </summary>
        private void getSocket(string _ip, int _port, out ClientSocket sock)
        {
            ConnectInfo ci = new ConnectInfo()
            {
                ip = _ip,
                port = _port
            };
            if (!m_socks.TryGetValue(ci, out sock))
            {
                sock = new ClientSocket(_ip, _port);
                sock.PingTime = _pingTime;
                sock.OnBeginConnect += new ClientSocket.OnBeginConnectHandler(OnBeginConnect_Sock);
                sock.OnConnected += new ClientSocket.OnConnectedHandler(OnConnected_Sock);
                sock.OnDisconnected += new ClientSocket.OnDisconnectedHandler(OnDisconnected_Sock);
                sock.OnConnectError += new ClientSocket.OnConnectErrorHandler(OnClientConnectError_Sock);
                m_socks[ci] = sock;
                sock.AsynConnect();
            }
        }

        public void Add(string id, string ip, int port)
        {
            ClientSocket so;
            getSocket(ip, port, out so);
            if (so != null)
            {
                // An id of "*" makes this socket accept every terminal from then on.
                so.AddTerminal(id);
            }
        }

        #region Events
        public delegate void OnBeginConnectHandler(Socket soc, string ip, int port);

        public event OnBeginConnectHandler OnBeginConnect;

        public delegate void OnConnectedHandler(Socket soc, string ip, int port);

        public event OnConnectedHandler OnConnected;

        public delegate void OnDisconnectedHandler(Socket soc, string ip, int port, Exception e);

        public event OnDisconnectedHandler OnDisconnected;

        public delegate void OnConnectErrorHandler(Socket soc, string ip, int port, Exception e);

        public event OnConnectErrorHandler OnConnectError;

        public void OnClientConnectError_Sock(Socket soc, string ip, int port, Exception e)
        {
            if (OnConnectError != null)
            {
                OnConnectError(soc, ip, port, e);
            }
        }

        void OnBeginConnect_Sock(Socket soc, string ip, int port)
        {
            if (OnBeginConnect != null)
            {
                OnBeginConnect(soc, ip, port);
            }
        }

        private void OnConnected_Sock(Socket soc, string ip, int port)
        {
            if (OnConnected != null)
            {
                OnConnected(soc, ip, port);
            }
        }

        private void OnDisconnected_Sock(Socket soc, string ip, int port, Exception e)
        {
            if (OnDisconnected != null)
            {
                OnDisconnected(soc, ip, port, e);
            }
        }

        public delegate void OnSendErrorHandler(string message);
        public event OnSendErrorHandler OnSendError;

        public delegate void OnTrySendHandler(string id);

        public event OnTrySendHandler OnTrySend;

        #endregion

        public bool Send(string id, byte[] value)
        {
            if (OnTrySend != null)
            {
                OnTrySend(id);
            }
            // ret is true once any socket has sent. Each socket that is disconnected or whose
            // Send fails is reported: if A sends and B fails, B is reported and the result is true.
            bool ret = false;
            foreach (var item in m_socks)
            {
                ClientSocket sk = item.Value;
                if (sk != null && sk.IsSupportTerminal(id))
                {
                    bool sent = false;
                    if (item.Value.IsConnected)
                    {
                        sent = item.Value.Send(value);
                        if (sent)
                        {
                            ret = true;
                        }
                    }
                    if (!sent)
                    {
                        string message = string.Format("No connection with {0}:{1} for terminal '{2}'", item.Value.IpAddress, item.Value.Port, id);
                        if (OnSendError != null) 
                        {
                            OnSendError(message);
                        }
                    }
                }
            }
            // "*" is exempt from the no-destination message. It matches only sockets set to accept
            // all terminals, because AddTerminal never stores "*" in the terminal set.
            if (id != "*" && !ret)
            {
                string message = string.Format("Terminal '{0}' don't have destination!", id);
                if (OnSendError != null) 
                {
                    OnSendError(message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Handlers are removed by creating new delegates, which compare equal by target and
        /// method; OnConnectError stays attached. Each ClientSocket.Close joins that socket's
        /// thread, so this call blocks until every connect loop has ended.
        /// </summary>
        public void Close()
        {
            foreach (var so in m_socks.Select(x=>x.Value))
            {
                so.OnBeginConnect -= new ClientSocket.OnBeginConnectHandler(OnBeginConnect_Sock);
                so.OnConnected -= new ClientSocket.OnConnectedHandler(OnConnected_Sock);
                so.OnDisconnected -= new ClientSocket.OnDisconnectedHandler(OnDisconnected_Sock);
                so.Close();
            }
            m_socks.Clear();
        }
    }
}
