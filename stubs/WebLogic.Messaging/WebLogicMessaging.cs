/*
 * Stand-in for the WebLogic JMS .NET client (WebLogic.Messaging), a vendor SDK that no registry
 * serves. It holds only the members MixForward's JMSClient calls. Instead of the t3 protocol it
 * carries text messages over a plain TCP connection to the host and port of the t3:// URL: after
 * Start the connection sends one line "SUBSCRIBE <topic> <client id>" for each consumer, and every
 * line the peer sends back is delivered to the consumers as one text message: the UTF-8 text before
 * each LF, a CR before it kept as part of the text. A connection that fails or closes raises
 * IConnection.Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebLogic.Messaging.Constants;

namespace WebLogic.Messaging.Constants
{
    public enum SessionMode
    {
        AUTO_ACKNOWLEDGE
    }
}

namespace WebLogic.Messaging
{
    public interface IDestination
    {
        string Name { get; }
    }

    public interface ITopic : IDestination
    {
    }

    public interface IMessage
    {
        string JMSMessageID { get; }
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(IMessage message)
        {
            Message = message;
        }

        public IMessage Message { get; private set; }
    }

    public delegate void MessageEventHandler(IMessageConsumer sender, MessageEventArgs args);

    public interface IMessageConsumer
    {
        event MessageEventHandler Message;
    }

    public interface ISession
    {
        IMessageConsumer CreateConsumer(IDestination destination);
    }

    public interface IConnection
    {
        event EventHandler Exception;
        string ClientID { get; set; }
        ISession CreateSession(SessionMode mode);
        void Start();
        void Close();
    }

    public interface IConnectionFactory
    {
        IConnection CreateConnection();
    }

    public interface IContext
    {
        IConnectionFactory LookupConnectionFactory(string name);
        IDestination LookupDestination(string name);
    }

    public static class ContextFactory
    {
        private const string PROVIDER_URL = "weblogic.naming.provider.url";

        /// <summary>
        /// Reads host and port from the t3://host:port provider URL.
        /// </summary>
        public static IContext CreateContext(IDictionary<string, object> environment)
        {
            var uri = new Uri((string)environment[PROVIDER_URL]);
            return new Context(uri.Host, uri.Port);
        }
    }

    internal class Context : IContext, IConnectionFactory
    {
        private readonly string _host;
        private readonly int _port;

        public Context(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public IConnectionFactory LookupConnectionFactory(string name)
        {
            // The name is ignored and the context itself is returned as the factory, while the
            // WebLogic client resolves the name through the server's JNDI tree.
            return this;
        }

        public IDestination LookupDestination(string name)
        {
            // Any name gives a new topic of that name without asking a server, while the WebLogic
            // client looks the destination up through JNDI.
            return new Topic(name);
        }

        public IConnection CreateConnection()
        {
            return new Connection(new TcpClient(_host, _port));
        }
    }

    internal class Topic : ITopic
    {
        public Topic(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    internal class TextMessage : ITextMessage
    {
        public string JMSMessageID { get; set; }
        public string Text { get; set; }
    }

    internal class Connection : IConnection, ISession
    {
        private readonly TcpClient _client;
        private readonly List<Consumer> _consumers = new List<Consumer>();
        private Thread _reader;
        private volatile bool _stopped;

        public Connection(TcpClient client)
        {
            _client = client;
        }

        public event EventHandler Exception;
        public string ClientID { get; set; }

        public ISession CreateSession(SessionMode mode)
        {
            // The mode is ignored and the connection itself serves as its only session, so every
            // call returns the same object, while the WebLogic client creates a separate session
            // on each call.
            return this;
        }

        public IMessageConsumer CreateConsumer(IDestination destination)
        {
            var consumer = new Consumer(destination);
            lock (_consumers)
                _consumers.Add(consumer);
            return consumer;
        }

        public void Start()
        {
            var stream = _client.GetStream();
            lock (_consumers)
            {
                foreach (var consumer in _consumers)
                {
                    byte[] line = Encoding.UTF8.GetBytes(string.Format("SUBSCRIBE {0} {1}\n", consumer.Destination.Name, ClientID));
                    stream.Write(line, 0, line.Length);
                }
            }
            _reader = new Thread(readLines) { IsBackground = true, Name = "JMS " + ClientID };
            _reader.Start();
        }

        public void Close()
        {
            _stopped = true;
            _client.Close();
        }

        private void readLines()
        {
            long number = 0;
            try
            {
                var stream = new BufferedStream(_client.GetStream());
                var bytes = new MemoryStream();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b != '\n')
                    {
                        bytes.WriteByte((byte)b);
                        continue;
                    }
                    string line = Encoding.UTF8.GetString(bytes.ToArray());
                    bytes.SetLength(0);
                    var message = new TextMessage { JMSMessageID = string.Format("ID:{0}.{1}", ClientID, ++number), Text = line };
                    Consumer[] consumers;
                    lock (_consumers)
                        consumers = _consumers.ToArray();
                    foreach (var consumer in consumers)
                        consumer.Deliver(message);
                }
            }
            catch (Exception)
            {
            }
            if (!_stopped && Exception != null)
                Exception(this, EventArgs.Empty);
        }
    }

    internal class Consumer : IMessageConsumer
    {
        public Consumer(IDestination destination)
        {
            Destination = destination;
        }

        public IDestination Destination { get; private set; }

        public event MessageEventHandler Message;

        public void Deliver(IMessage message)
        {
            var handler = Message;
            if (handler != null)
                handler(this, new MessageEventArgs(message));
        }
    }
}
