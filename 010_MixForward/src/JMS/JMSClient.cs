/*
 * Subscribes to a WebLogic JMS topic and raises an event for each text message received. Start
 * runs a timer that calls connect every five seconds, and connect acts only while State is
 * Diconnected. A successful attempt looks up the connection factory and the topic, then builds a
 * connection, an auto-acknowledge session and a consumer, and raises OnConnected. An exception on
 * the connection sets State back to Diconnected, so the next timer tick reconnects. State is
 * locked because the timer thread and the connection's exception callback both write it.
 */
using DRAREREX.Misc;

using System;
using System.Collections.Generic;
using System.Threading;

using WebLogic.Messaging;
using WebLogic.Messaging.Constants;


namespace JMS
{
    public class JMSClient : IDisposable
    {
        public class JMSMessageArgs : EventArgs
        {
            public string MessageId { get; set; }
            public string Message { get; set; }
        }

        public enum EClientState
        {
            Diconnected   = 0,
            Connecting  = 1,
            Connected  = 2
        }

        private static readonly string CONN_FACTORY = "pip.common.XAConnectionFactory";
        private static readonly string CLIENT_ID = "pip.ExampleClientCCTV";
        private static readonly string SUBSCRIPTION = "pip.ExampleSubscription";

        private Timer _timer;

        IConnectionFactory _connectionFactory;
        IConnection _connection;
        ISession _session;
        IMessageConsumer _subscriber;
        ITopic _topic;

        private string _url;
        private string _user;
        private string _password;

        /// <summary>
        /// Backing store for State; read and write it only through State so that the lock is
        /// applied.
        /// </summary>
        private EClientState _state { get; set; }
        public EClientState State 
        { 
            get
            {
                lock (_stateLock)
                {
                    return _state;
                }
            }
            set
            {
                lock (_stateLock)
                {
                    _state = value;
                }
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so the lock object exists before the
        /// constructor first assigns State.
        /// </summary>
        private object _stateLock = new object();

        /// <summary>
        /// Used as the topic name passed to init when connecting.
        /// </summary>
        public const string TopicName = "pip.receipts.POSLogLineByLine";


        public JMSClient(string url, string user, string password)
        {
            _url = url;
            _user = user;
            _password = password;
            State = EClientState.Diconnected;
        }

        public event EventHandler<JMSMessageArgs> OnMessage;
        public event EventHandler<EventArgs> OnConnected;
        public event EventHandler<EventArgs> OnDisconnected;
        public event ContainingEventHandler<Exception> OnError;


        public void Start()
        {
            // A due time of 0 makes the first attempt immediate, then one attempt every 5000 ms
            // until Dispose; ticks that arrive while Connecting or Connected return without doing
            // anything.
            _timer = new Timer(timerCallback, this, 0, 5000);
        }

        private bool connect()
        {
            // Connecting marks an attempt in progress, so a tick that fires during a slow context
            // lookup skips instead of starting a second connection.
            if (State == EClientState.Diconnected)
            {
                try
                {
                    State = EClientState.Connecting;
                    System.Diagnostics.Trace.WriteLine("Debug Start get Context");
                    IContext context = getInitialContext(_url, _user, _password);
                    System.Diagnostics.Trace.WriteLine("Debug Stop get Context");
                    init(context, TopicName);
                    State = EClientState.Connected;
                    CSU.Call(this, OnConnected, EventArgs.Empty);
                    return true;
                }
                catch (Exception ex)
                {
                    // Going back to Diconnected lets the next tick retry, and the error goes to
                    // OnError instead of escaping on the timer thread.
                    State = EClientState.Diconnected;
                    CSU.Call(this, OnError, ex);
                }
            }
            return false;
        }

        void timerCallback(Object state)
        {
            connect();
        }

        private static IContext getInitialContext(string url, string user, string password)
        {
            IDictionary<string, object> env = new Dictionary<string, object>();

            env["weblogic.naming.provider.url"] = url;

            if (!String.IsNullOrEmpty(user))
            {
                env["java.naming.security.principal"] = user;
            }

            // Credentials are set under the same user check, so a password given with an empty
            // user is dropped.
            if (!String.IsNullOrEmpty(user))
            {
                env["java.naming.security.credentials"] = password;
            }

            return ContextFactory.CreateContext(env);
        }

        public void init(IContext context, String topicName)
        {
            _connectionFactory = context.LookupConnectionFactory(CONN_FACTORY);
            _topic = (ITopic)context.LookupDestination(topicName);

            // A reconnect closes the connection of the previous attempt, with its session and
            // consumer, before the fields take the new ones.
            if (_connection != null)
            {
                try
                {
                    _connection.Close();
                }
                catch { }
            }
            _connection = _connectionFactory.CreateConnection();
            // OnDisconnected is raised only on the first exception after a connection; later
            // exceptions find State already Diconnected and raise nothing, while the timer
            // reconnects.
            _connection.Exception += (s, a) => 
                { 
                    if(State != EClientState.Diconnected) 
                        CSU.Call(this, OnDisconnected, EventArgs.Empty);
                    
                    State = EClientState.Diconnected; 
                };
            // The GUID suffix gives each new connection a distinct client id, for example
            // pip.ExampleClientCCTV followed by a dot and an upper-case GUID.
            _connection.ClientID = String.Format("{0}.{1}", CLIENT_ID, Guid.NewGuid().ToString().ToUpper());
            
            // In AUTO_ACKNOWLEDGE mode the session acknowledges each message once the Message
            // handler returns.
            _session = _connection.CreateSession(SessionMode.AUTO_ACKNOWLEDGE);

            _topic = (ITopic)context.LookupDestination(topicName);

            IDestination dest = context.LookupDestination(topicName);
            _subscriber = _session.CreateConsumer(dest);
            _subscriber.Message += onMessage;
            // The connection is started last, so delivery begins only after onMessage is attached
            // to the consumer.
            _connection.Start();
        }

        private void onMessage(IMessageConsumer consumer, MessageEventArgs args)
        {
            // Messages that are not ITextMessage are dropped without any event.
            ITextMessage message = args.Message as ITextMessage;

            if (message != null)
            {
                CSU.Call(this, OnMessage, new JMSMessageArgs { MessageId = message.JMSMessageID, Message = message.Text });
            }
        }

        /// <summary>
        /// The timer is disposed first so that no tick can start a new connection while this one is
        /// being closed; any exception from Close is swallowed.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            if (_connection != null)
            {
                try
                {
                    _connection.Close();
                }
                catch { }

                _connection = null;
            }
        }
    }
}
