/*
 * Stand-in for the video system's messaging client, Iidk.Client. It carries message texts both ways
 * over a TCP connection to the host it is given, on the port from its settings file Iidk.xml
 * beside this assembly. Each message is one UTF-8 line (Msg escapes line breaks in its values).
 * On connecting it first sends IIDK|<id>|CONNECT|type<object type>, so the other end (the core or
 * a POS server, played by a test or by IidkCore) knows who is talking. A lost or refused
 * connection is tried again every second until the client is disposed. Events are raised on the
 * client's own thread; a handler's exception is logged and does not stop it.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DRAREREX.Misc;

namespace Iidk
{
    public class Client : IDisposable
    {
        public enum ResponceType
        {
            ResponceTypeRaw
        }

        public class MessageEventArgs : EventArgs
        {
            public MessageEventArgs(Msg message)
            {
                Message = message;
            }

            public Msg Message { get; private set; }
        }

        private const int RECONNECT_MS = 1000;

        private readonly string _id;
        private readonly string _host;
        private readonly string _objType;
        private readonly object _lock = new object();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private TcpClient _tcp;
        private StreamWriter _writer;
        private Thread _thread;

        /// <summary>
        /// The response type and the last six options are kept by the real client; the stand-in
        /// needs none of them.
        /// </summary>
        public Client(string id, string host, string objType, ResponceType responceType, bool option1, bool option2, string text1, string text2, string text3, bool option3)
        {
            _id = id;
            _host = host;
            _objType = objType;
        }

        public object Tag { get; set; }

        public event EventHandler<MessageEventArgs> OnMessage;

        public event EventHandler OnConnected;

        public event EventHandler OnDisconnected;

        public void Connect()
        {
            lock (_lock)
            {
                if (_thread != null)
                    return;
                _thread = new Thread(run) { IsBackground = true, Name = "Iidk " + _objType };
                _thread.Start();
            }
        }

        /// <summary>
        /// A message sent while not connected is dropped, with a log line.
        /// </summary>
        public void SendReact(string text)
        {
            lock (_lock)
            {
                try
                {
                    if (_writer == null)
                        throw new IOException("not connected");
                    _writer.WriteLine(text);
                }
                catch (IOException e)
                {
                    Log(string.Format("{0}: not sent ({1}): {2}", _objType, e.Message, text));
                }
            }
        }

        public static void Log(string text)
        {
            Console.WriteLine("[{0:HH:mm:ss.fff}] {1}", DateTime.Now, text);
        }

        public void Dispose()
        {
            _stop.Set();
            lock (_lock)
            {
                if (_tcp != null)
                    _tcp.Close();
            }
        }

        private void run()
        {
            int port = int.Parse((string)XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(Client).Assembly.Location), "Iidk.xml")).Root.Element("Port"));
            while (!_stop.WaitOne(0))
            {
                TcpClient tcp = new TcpClient();
                try
                {
                    tcp.Connect(_host, port);
                }
                catch (SocketException)
                {
                    tcp.Close();
                    _stop.WaitOne(RECONNECT_MS);
                    continue;
                }
                StreamReader reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
                lock (_lock)
                {
                    _tcp = tcp;
                    _writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    Msg hello = new Msg("IIDK", _id, "CONNECT");
                    hello.SetParam("type", _objType);
                    _writer.WriteLine(hello.ToString());
                }
                raise(OnConnected, EventArgs.Empty);
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                            raise(OnMessage, new MessageEventArgs(new Msg(line)));
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                lock (_lock)
                {
                    _writer = null;
                    _tcp = null;
                }
                tcp.Close();
                if (!_stop.WaitOne(0))
                {
                    raise(OnDisconnected, EventArgs.Empty);
                    _stop.WaitOne(RECONNECT_MS);
                }
            }
        }

        private void raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            try
            {
                if (handler != null)
                    handler(this, args);
            }
            catch (Exception e)
            {
                Log(string.Format("{0}: handler failed: {1}", _objType, e));
            }
        }

        private void raise(EventHandler handler, EventArgs args)
        {
            try
            {
                if (handler != null)
                    handler(this, args);
            }
            catch (Exception e)
            {
                Log(string.Format("{0}: handler failed: {1}", _objType, e));
            }
        }
    }
}
