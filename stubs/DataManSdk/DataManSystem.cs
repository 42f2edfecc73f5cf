/*
 * Stand-in for the reader connection of the Cognex DataMan SDK: EthSystemConnector, DataManSystem
 * and ConnectionState, with only the members the 012 DataMan plug-in calls.
 *
 * The connector opens a TCP connection to the reader's address and port. The reader is whoever
 * listens there, and the link is plain ASCII lines (CR LF or LF):
 *   system -> reader: "LOGIN <user> <password>" on Connect, "SET RESULTTYPES <ReadString,Image>" on
 *                     SetResultTypes; each command waits DefaultTimeout ms for one reply line.
 *   reader -> system: "OK" (or "ERROR <text>", which fails the command) as a reply, and
 *                     "RESULT <id> <Type>:<base64> [<Type>:<base64>...]" for one read, where Type is
 *                     ReadString (the result XML document) or Image (the image file's bytes).
 * Results go to the ResultCollectors of the system. When the reader closes a connected link the
 * state falls back to Disconnected and SystemDisconnected is raised.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cognex.DataMan.SDK
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// The TCP link to one reader; the login it carries is sent by DataManSystem.Connect.
    /// </summary>
    public class EthSystemConnector : IDisposable
    {
        private readonly IPAddress _address;
        private readonly int _port;
        private TcpClient _client;

        public EthSystemConnector(IPAddress address, int port)
        {
            _address = address;
            _port = port;
        }

        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Connects and returns the stream; keepAliveTime and keepAliveInterval (ms) become the
        /// socket's TCP keep-alive idle time and probe interval.
        /// </summary>
        internal Stream Open(bool keepAlive, int keepAliveTime, int keepAliveInterval)
        {
            Close();
            _client = new TcpClient(_address.AddressFamily);
            _client.Connect(_address, _port);
            if (keepAlive)
            {
                byte[] values = new byte[12];
                BitConverter.GetBytes(1).CopyTo(values, 0);
                BitConverter.GetBytes(keepAliveTime).CopyTo(values, 4);
                BitConverter.GetBytes(keepAliveInterval).CopyTo(values, 8);
                _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _client.Client.IOControl(IOControlCode.KeepAliveValues, values, null);
            }
            return _client.GetStream();
        }

        internal void Close()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class DataManSystem : IDisposable
    {
        private readonly EthSystemConnector _connector;
        private readonly object _commandLock = new object();
        private readonly object _stateLock = new object();
        private StreamWriter _writer;
        private BlockingCollection<string> _replies;
        private bool _keepAlive;
        private int _keepAliveTime;
        private int _keepAliveInterval;
        private volatile bool _disposed;
        private volatile ConnectionState _state = ConnectionState.Disconnected;

        public DataManSystem(EthSystemConnector connector)
        {
            _connector = connector;
            DefaultTimeout = 5000;
        }

        public event EventHandler SystemConnected;
        public event EventHandler SystemDisconnected;

        /// <summary>
        /// Every RESULT line the reader sends, as its simple results; ResultCollector listens here.
        /// </summary>
        internal event Action<List<SimpleResult>> ResultArrived;

        /// <summary>
        /// How long a command waits for the reader's reply, in ms.
        /// </summary>
        public int DefaultTimeout { get; set; }

        public ConnectionState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Applies to the connections opened by later Connect calls.
        /// </summary>
        public void SetKeepAliveOptions(bool enable, int time, int interval)
        {
            _keepAlive = enable;
            _keepAliveTime = time;
            _keepAliveInterval = interval;
        }

        /// <summary>
        /// Opens the link and logs in; on success the state is Connected and SystemConnected is
        /// raised, on failure the link is closed, the state is Disconnected and the error thrown.
        /// </summary>
        public void Connect()
        {
            _state = ConnectionState.Connecting;
            var replies = new BlockingCollection<string>();
            try
            {
                Stream stream = _connector.Open(_keepAlive, _keepAliveTime, _keepAliveInterval);
                lock (_commandLock)
                {
                    _replies = replies;
                    _writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                }
                var reader = new StreamReader(stream, Encoding.ASCII);
                new Thread(() => readLoop(reader, replies)) { IsBackground = true }.Start();
                sendCommand("LOGIN " + _connector.UserName + " " + _connector.Password);
                lock (_stateLock)
                {
                    if (replies.IsAddingCompleted)
                        throw new IOException("The reader closed the connection");
                    _state = ConnectionState.Connected;
                }
            }
            catch (Exception)
            {
                _connector.Close();
                _state = ConnectionState.Disconnected;
                throw;
            }
            SystemConnected?.Invoke(this, EventArgs.Empty);
        }

        public void SetResultTypes(ResultTypes types)
        {
            sendCommand("SET RESULTTYPES " + types.ToString().Replace(" ", ""));
        }

        private void sendCommand(string command)
        {
            lock (_commandLock)
            {
                if (_writer == null)
                    throw new InvalidOperationException("Not connected");
                _writer.WriteLine(command);
                string reply;
                if (!_replies.TryTake(out reply, DefaultTimeout))
                    throw new TimeoutException(string.Format("No reply from the reader to \"{0}\"", command));
                if (!reply.StartsWith("OK"))
                    throw new InvalidOperationException(string.Format("The reader refused \"{0}\": {1}", command, reply));
            }
        }

        private void readLoop(StreamReader reader, BlockingCollection<string> replies)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("RESULT "))
                        dispatchResult(line);
                    else
                        replies.Add(line);
                }
            }
            catch (Exception)
            {
            }

            bool wasConnected;
            lock (_stateLock)
            {
                replies.CompleteAdding();
                wasConnected = _replies == replies && _state == ConnectionState.Connected;
                if (wasConnected)
                    _state = ConnectionState.Disconnected;
            }
            if (wasConnected && !_disposed)
            {
                _connector.Close();
                SystemDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// "RESULT 7 ReadString:PHJl... Image:/9j/..." gives the simple results (ReadString, 7) and
        /// (Image, 7). A line that does not parse is skipped.
        /// </summary>
        private void dispatchResult(string line)
        {
            var results = new List<SimpleResult>();
            try
            {
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int id = int.Parse(fields[1]);
                for (int i = 2; i < fields.Length; i++)
                {
                    int colon = fields[i].IndexOf(':');
                    var type = (ResultTypes)Enum.Parse(typeof(ResultTypes), fields[i].Substring(0, colon), true);
                    results.Add(new SimpleResult(new ResultId(type, id), Convert.FromBase64String(fields[i].Substring(colon + 1))));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Skipped reader line: " + e.Message);
                return;
            }
            ResultArrived?.Invoke(results);
        }

        /// <summary>
        /// Closes the link without raising SystemDisconnected.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _connector.Close();
            _state = ConnectionState.Disconnected;
        }
    }
}
