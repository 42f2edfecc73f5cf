/*
 * Keeps one outgoing TCP connection alive on its own thread and lets callers write whole buffers
 * to it. AsynConnect creates the socket and starts ThreadMethod, which loops until the exit flag
 * is set. While disconnected, the loop replaces the socket and connects; after a failure it waits
 * five seconds or until Close. While connected, it waits up to the ping interval for a send and
 * sends an XML keep-alive block when none comes. Send writes under lock(this) and signals the send
 * event to restart that wait. Close sets the flag, shuts the socket, wakes both events and joins
 * the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using System.Threading;


namespace PosNetTransport
{
    class ClientSocket
    {

        #region Variables

        Socket m_sock = null;
        Thread m_ConnectThread;
        /// <summary>
        /// 0 while the loop should run and 1 to stop it; written with Interlocked.Exchange and read
        /// directly by the loop.
        /// </summary>
        long m_ExitThread;
        IPAddress m_ipAddress;
        int m_nport;
        /// <summary>
        /// Delay in ms before retrying after a failed connect.
        /// </summary>
        int m_nSleep = 5000;
        /// <summary>
        /// Keep-alive interval in ms; 0 or less turns pings off, and the connected loop then only
        /// polls every 100 ms.
        /// </summary>
        int m_nPingTime = 10000;

        /// <summary>
        /// Once "*" has been added, the set is cleared and any later ids are ignored, because every
        /// terminal already matches.
        /// </summary>
        bool m_sendAllTerminals = false;
        HashSet<string> m_terminals = new HashSet<string>();

        AutoResetEvent m_hExitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by every successful Send so that the ping wait sees recent traffic.
        /// </summary>
        AutoResetEvent m_hSendEvent = new AutoResetEvent(false);

        #endregion

        #region Constructors

        public ClientSocket(string ip, int port)
        {
            // IPAddress.Parse throws FormatException on text that is not an address.
            m_ipAddress = IPAddress.Parse(ip);
            m_nport = port;
        }

        #endregion

        public int PingTime
        {
            set 
            {
                // Converts seconds to milliseconds, so 15 becomes 15000.
                m_nPingTime = value*1000;
            }
        }

        public string IpAddress
        {
            get
            {
                return m_ipAddress.ToString();
            }
        }

        public int Port
        {
            get
            {
                return m_nport;
            }
        }

        public void AddTerminal(string terminal)
        {
            if (!m_sendAllTerminals)
            {
                if (terminal == "*")
                {
                    m_sendAllTerminals = true;
                    m_terminals.Clear();
                }
                else
                {
                    m_terminals.Add(terminal);
                }
            }
        }

        public bool IsSupportTerminal(string terminal)
        {
            return m_sendAllTerminals || m_terminals.Contains(terminal);
        }

        public bool IsConnected
        {
            get
            {
                lock (this)
                {
                    // Connected reflects the outcome of the last socket operation, not a live
                    // check; the lock keeps this from reading m_sock while the connect loop swaps
                    // it. Before AsynConnect there is no socket, so it is not connected.
                    return m_sock != null && m_sock.Connected;
                }
            }
        }

        #region Events

        public delegate void OnBeginConnectHandler(Socket soc, string ip, int port);

        public event OnBeginConnectHandler OnBeginConnect;

        public delegate void OnConnectedHandler(Socket soc, string ip, int port);

        public event OnConnectedHandler OnConnected;

        public delegate void OnDisconnectedHandler(Socket soc, string ip, int port, Exception ex);

        public event OnDisconnectedHandler OnDisconnected;

        public delegate void OnConnectErrorHandler(Socket soc, string ip, int port, Exception ex);
        public event OnConnectErrorHandler OnConnectError;

        #endregion

        /// <summary>
        /// Loops until the whole buffer is written: with 1000 bytes and a first send of 600, the
        /// next call sends 400 starting at offset 600. Buffer-full errors retry every 30 ms with no
        /// limit, other socket errors raise OnDisconnected and return false, and a null socket
        /// returns false.
        /// </summary>
        public bool Send(byte[] buffer)
        {
            lock (this)
            {
                if (m_sock != null)
                {
                    int len = buffer.Length;
                    int offs = 0;
                    do
                    {
                        try
                        {
                            offs += m_sock.Send(buffer, offs, len - offs, SocketFlags.None);
                        }
                        catch (ObjectDisposedException)
                        {
                            System.Diagnostics.Debugger.Log(0, "1", "\n Send: Socket has been closed\n");
                            return false;
                        }
                        catch (SocketException se)
                        {
                            if (se.SocketErrorCode == SocketError.WouldBlock ||
                                se.SocketErrorCode == SocketError.IOPending ||
                                se.SocketErrorCode == SocketError.NoBufferSpaceAvailable)

                            {
                                // socket buffer is probably full, wait and try again
                                Thread.Sleep(30);
                            }
                            else
                            {
                                if (OnDisconnected != null)
                                {
                                    OnDisconnected(m_sock, m_ipAddress.ToString(), m_nport, se);
                                }
                                return false;
                            }
                        }
                    } while (offs < len);
                    m_hSendEvent.Set();
                    return true;
                }
            }
            return false;
        }

        public bool SendText(string value)
        {
            // Encoding.Default is the system's ANSI code page, so non-ASCII text depends on the
            // machine's settings.
            var bytes = System.Text.Encoding.Default.GetBytes(value);
            return Send(bytes);
        }

        /// <summary>
        /// Does nothing if the thread was never started. The flag is set before the socket is
        /// closed so that the loop will not reconnect; both events are set to wake whichever wait
        /// the loop is in, and Join blocks until it exits.
        /// </summary>
        public void Close()
        {
            if (m_ConnectThread != null)
            {
                System.Threading.Interlocked.Exchange(ref m_ExitThread, 1);
                lock (this)
                {
                    if (m_sock != null)
                    {
                        if (m_sock.Connected)
                        {
                            m_sock.Shutdown(SocketShutdown.Both);
                        }
                        m_sock.Close();
                    }
                }
                m_hSendEvent.Set();
                m_hExitEvent.Set();
                m_ConnectThread.Join();
                m_ConnectThread = null;
            }
        }

        /// <summary>
        /// Only one connect thread per instance; a call while it is running does nothing.
        /// </summary>
        public void AsynConnect()
        {
            if (m_ConnectThread == null)
            {
                System.Threading.Interlocked.Exchange(ref m_ExitThread, 0);
                // The socket is created here so that m_sock is not null before the thread starts;
                // the loop replaces it before every connect attempt.
                m_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                m_ConnectThread = new Thread(ThreadMethod);
                m_ConnectThread.Name = string.Format("Thread #{0}:{1}", IpAddress, m_nport);
                m_ConnectThread.Start();
            }
        }

        private void ThreadMethod()
        {
            IPEndPoint endpoint = new IPEndPoint(m_ipAddress, m_nport);
            // Keep-alive template: {0:s} gives the sortable yyyy-MM-ddTHH:mm:ss form and {1:D3}
            // pads the milliseconds, so 7 becomes 007.
            string keepAliveFormat = "<TransactionBlock>\n"+
            "<FunctionNumber>77777</FunctionNumber>\n"+
            "<DateTime>{0:s}.{1:D3}</DateTime>\n"+
            "</TransactionBlock>\n";
            while (m_ExitThread == 0)
            {
                if (!m_sock.Connected)
                {
                    try
                    {
                        if (OnBeginConnect != null)
                        {
                            OnBeginConnect(m_sock, m_ipAddress.ToString(), m_nport);
                        }
                        // The swap happens under the lock so that Send and IsConnected never use a
                        // socket that is half replaced; the close of the old one may fail and is
                        // only logged.
                        lock (this)
                        {
                            // Close may have closed the socket since the loop checked the flag;
                            // then no fresh socket is made and connected.
                            if (m_ExitThread != 0)
                            {
                                break;
                            }
                            try
                            {
                                m_sock.Close();
                                m_sock = null;
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debugger.Log(0, "1", ex.Message);
                            }
                            m_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        }
                        m_sock.Connect(endpoint);

                        if (OnConnected != null)
                        {
                            OnConnected(m_sock, m_ipAddress.ToString(), m_nport);
                        }
                    }
                    catch (Exception oe)
                    {
                        if (OnConnectError != null)
                        {
                            OnConnectError(m_sock, m_ipAddress.ToString(), m_nport, oe);
                        }
                        // Waits 5000 ms before retrying, or less if Close sets the exit event.
                        m_hExitEvent.WaitOne(m_nSleep, false);
                    }
                }
                else
                {
                    // WaitOne returns false on timeout, meaning no Send happened within the
                    // interval, so a ping is sent. After a send, or with pings off, the else
                    // branch pauses 100 ms.
                    if (m_nPingTime > 0 && !m_hSendEvent.WaitOne(m_nPingTime, false))
                    {
                        DateTime now = DateTime.Now;
                        SendText(string.Format(keepAliveFormat, now, now.Millisecond));
                        // The ping's own successful Send set the event; clearing it keeps the ping
                        // from counting as traffic, so the next interval starts fresh.
                        m_hSendEvent.Reset();
                    }
                    else
                    {
                        m_hExitEvent.WaitOne(100, false);
                    }
                }
            }
        }
    }
}
