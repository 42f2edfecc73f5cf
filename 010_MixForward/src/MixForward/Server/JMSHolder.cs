/*
 * Connects to a messaging broker as a client and raises each incoming text message, as UTF-8
 * bytes, through OnDataReceived with "JMS" as client id. Start builds a new JMSClient from the
 * configured URL and credentials, wires its events and starts it. Stop disposes and forgets the
 * client. Send always returns true and does nothing with the data.
 */
using System;
using System.Text;

using DRAREREX.Misc;
using ForwardContracts;

using JMS;

namespace MixForward.Server
{
    class JMSHolder : IServer, IErrorReporter
    {
        const string JMS = "JMS";

        JMSSettings _settings;

        JMSClient _client = null;

        public JMSHolder(JMSSettings settings)
        {
            _settings = settings;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", JMS, _settings.Url);
        }

        const string NAME = "JMS client";

        #region IServer implementation

        public string Name
        {
            get { return NAME; }
        }

        public bool Start()
        {
            // Each Start builds a new client, so Stop must come before a restart to release the
            // previous one.
            _client = new JMSClient(_settings.Url, _settings.Login, _settings.Password);
            _client.OnMessage += (s, a)=>
            {
                // Exceptions from encoding or from subscribers are swallowed, so they never
                // propagate back into the client.
                try
                {
                    var buffer = Encoding.UTF8.GetBytes(a.Message);
                    var info = new PluginAdditionalInfo();
                    CSU.Call(this, OnDataReceived, new ServerDataEventArgs(JMS, JMS, buffer, info));
                }
                catch{}
            };
            _client.OnConnected     += (s, a) => CSU.Call(this, OnClientConnected, new ServerEventArgs(JMS, JMS));
            _client.OnDisconnected  += (s, a) => CSU.Call(this, OnClientDisconnected, new ServerEventArgs(JMS, JMS));
            _client.OnError         += (s, a) => CSU.Call(this, OnError, a.Data);

            _client.Start();
            return true;
        }
        public void Stop()
        {
            // The null check lets Stop run before Start or more than once.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        public bool Send(string clientId, byte[] data)
        {
            return true;
        }

        public event EventHandler<ServerEventArgs> OnClientConnected;
        public event EventHandler<ServerEventArgs> OnClientDisconnected;
        public event EventHandler<ServerDataEventArgs> OnDataReceived;
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            Stop();
        }
        #endregion

        public event ContainingEventHandler<Exception> OnError;
    }
}
