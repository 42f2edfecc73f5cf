/*
 * Polls one TCP device on a background thread. Each cycle it optionally sends a fixed message,
 * reads up to 1024 bytes of reply and raises OnDataReceived, then pauses for the interval. A
 * zero-byte read, a timeout or any other exception ends the inner loop with OnClientDisconnected,
 * the socket is closed and the outer loop reconnects; a failed connect waits up to five seconds
 * before the next try.
 * Start and Stop share _exitThread and the socket under a lock on the instance. Stop closes the
 * socket so a blocking Receive fails, and sets the exit event to cut the retry wait short before
 * joining the thread.
 */
using ForwardContracts;
using DRAREREX.Misc;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MixForward.Server
{
	class TcpClientSimple : IDisposable
	{
        const string TCPCLIENT = "TCPCLIENT";

		public string Name
		{
			get { return string.Format("{0}:{1}", _address, _port); }
		}

		private Socket _sock;
		private IPAddress _address;
		private int _port;
		private string _message;
		/// <summary>
		/// Pause in milliseconds between poll cycles; zero or less means the next cycle starts at
		/// once.
		/// </summary>
		private int _interval;
        private string _terminalId;

		private bool _exitThread;
		private Thread _connectThread;
		private AutoResetEvent _exitEvent = new AutoResetEvent(false);
		/// <summary>
		/// Used both as the socket send and receive timeout and as the wait between failed
		/// connection attempts.
		/// </summary>
		private const int _sleep = 5000;

		public event EventHandler<ServerEventArgs> OnClientConnected;
		public event EventHandler<ServerEventArgs> OnClientDisconnected;
		public event EventHandler<ServerDataEventArgs> OnDataReceived;
		public event ContainingEventHandler<Exception> OnError;

		public TcpClientSimple(IPAddress address, int port, string message, int interval, string terminalId)
		{
			_address = address;
			_port = port;
			_message = message;
			_interval = interval;
            _terminalId = terminalId;
		}

		/// <summary>
		/// Creates the worker only when none exists, so a repeated Start returns true without
		/// starting a second thread.
		/// </summary>
		public bool Start()
		{
			if (_connectThread == null)
			{
				lock (this)
				{
					_exitThread = false;
				}
				_connectThread = new Thread(connectThread);
				_connectThread.Start();
			}
			return true;
		}
		public void Stop()
		{
			if (_connectThread != null)
			{
				lock (this)
				{
					_exitThread = true;
					closeSocket();
				}
				_exitEvent.Set();
				_connectThread.Join();
				_connectThread = null;
			}
		}

		/// <summary>
		/// Outer loop: connect, poll until failure, repeat; the exit flag is checked between
		/// connections and before each poll, so a Stop that came before the connect ends it.
		/// </summary>
		private void connectThread()
		{
			while (true)
			{
				lock (this)
				{
					if (_exitThread)
						break;
				}
				if (connectToSocket())
				{
					int bufferSize = 1024;
					byte[] recvBuffer = new byte[bufferSize];
					while (true)
					{
						lock (this)
						{
							if (_exitThread)
								break;
						}
						try
						{
							if (!string.IsNullOrEmpty(_message))
							{
								// The poll message is terminated with a carriage return and
								// encoded with the system default code page.
								byte[] sendBytes = System.Text.Encoding.Default.GetBytes(_message + "\r");
								_sock.Send(sendBytes);
							}
							// Receive blocks for at most _sleep milliseconds, so a device silent
							// for five seconds throws SocketException and is treated as
							// disconnected and reconnected.
							int nBytes = _sock.Receive(recvBuffer);
							// Zero bytes means the peer closed the connection; the thrown
							// exception leads to the general catch, which raises
							// OnClientDisconnected without OnError.
							if (nBytes == 0)
							{
								closeSocket();
								throw new Exception();
							}
							// Only the received bytes are copied out of the reused buffer; the
							// rest of a reply longer than 1024 bytes stays in the socket for the
							// next Receive.
							var data = recvBuffer.Take(Math.Min(nBytes, recvBuffer.Length)).ToArray();
							// Without a configured terminal id, the "address:port" name identifies
							// the terminal.
							var terminal = string.IsNullOrEmpty(_terminalId) ? Name : _terminalId;
							CSU.Call(this, OnDataReceived, new ServerDataEventArgs(Name, TCPCLIENT, data, new PluginAdditionalInfo { Terminal = terminal, Address = _address }));
						}
						catch (SocketException e)
						{
							CSU.Call(this, OnError, e);
							CSU.Call(this, OnClientDisconnected, new ServerEventArgs(TCPCLIENT, Name));
							break;
						}
						catch (Exception)
						{
							CSU.Call(this, OnClientDisconnected, new ServerEventArgs(TCPCLIENT, Name));
							break;
						}
						if (_interval > 0)
						{
							System.Threading.Thread.Sleep(_interval);
						}
					}
					closeSocket();
				}
				else
				{
					// Returns early when Stop sets the event, so stopping does not wait out the
					// full five seconds.
					_exitEvent.WaitOne(_sleep, false);
				}
			}
		}

		/// <summary>
		/// Returns true once Connect succeeds; on failure it reports OnError, disposes the socket
		/// and returns false so the caller waits and retries.
		/// </summary>
		private bool connectToSocket()
		{
			var ipEndpoint = new IPEndPoint(_address, _port);
			_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			_sock.ReceiveTimeout = _sleep;
			_sock.SendTimeout = _sleep;
			try
			{
				_sock.Connect(ipEndpoint);
				if (_sock.Connected)
				{
					CSU.Call(this, OnClientConnected, new ServerEventArgs(TCPCLIENT, Name));
				}
				return true;
			}
			catch (Exception e)
			{
				CSU.Call(this, OnError, e);
				closeSocket();
				return false;
			}
		}

		/// <summary>
		/// Errors during shutdown are swallowed, and _sock always ends up null, so the method can
		/// be called on an already closed socket.
		/// </summary>
		private void closeSocket()
		{
			try
			{
				if (_sock != null)
				{
					if (_sock.Connected)
					{
						_sock.Shutdown(SocketShutdown.Both);
					}
					_sock.Close();
				}
			}
			catch { }
			_sock = null;
		}

		void IDisposable.Dispose()
		{
			Stop();
		}
	}

}
