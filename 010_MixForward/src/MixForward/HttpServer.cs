/*
 * Streams text messages to remote terminals as Server-Sent Events over HTTP. Each request to
 * /transactions?terminalId=... gets its own WaitingQueueTransactions, stored under the terminal id
 * in m_transactions. PushMessage feeds those queues from other threads, and the request's task
 * drains its queue into the response until a write fails or the three-minute connection timeout
 * ends the stream. Start must be called before any client can connect, and Dispose stops the
 * listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace MixForward
{
    class HttpServer : IDisposable
    {
        public delegate void OnRemoteClientConnectedHandler(IPEndPoint endPoint, string terminalId);

        public event OnRemoteClientConnectedHandler OnClientConnected;

        public delegate void OnRemoteDisconnectedHandler(IPEndPoint endPoint, string terminalId, string exceptionMessage);

        public event OnRemoteDisconnectedHandler OnClientDisconnected; 
        public string Url { get; private set; }

        public string Ip { get; set; }

        public string Port { get; set; }

        private readonly HttpListener m_listener = new HttpListener();

        /// <summary>
        /// Maps a terminal id to its live request and queue, guarded by locking the dictionary
        /// itself; a new connection for the same terminal replaces the older entry.
        /// </summary>
        private readonly Dictionary<string, Tuple<HttpListenerContext, WaitingQueueTransactions>> m_transactions = new Dictionary<string, Tuple<HttpListenerContext, WaitingQueueTransactions>>();

        public HttpServer(string ip, string port)
        {
            Ip = ip;
            Port = port;
            Url = string.Format("{0}:{1}/transactions/", ip, port);
        }

        public bool Start()
        {
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            Listen();
            return true;
        }

        public void PushMessage(string terminalId, string messageTransaction)
        {
            lock (m_transactions)
            {
                Tuple<HttpListenerContext, WaitingQueueTransactions> trTuple;
                // A known terminal gets the message alone, an unknown id broadcasts it to every
                // connected terminal, and with no connections the message is dropped. Push can
                // wait until that queue's consumer pops or its timeout fires.
                if (m_transactions.TryGetValue(terminalId, out trTuple))
                {
                    trTuple.Item2.Push(messageTransaction); 
                }
                else
                {
                    foreach (var tr in m_transactions)
                    {
                        tr.Value.Item2.Push(messageTransaction);
                    }
                }
            }
        }

        public void Dispose()
        {
            try
            {
                if (m_listener.IsListening)
                {
                    m_listener.Stop();
                }
            }
            catch
            {
                
            }
        }

        private async void Listen()
        {
            try
            {          
                while (true)
                {
                    string terminalId = string.Empty;
                    WaitingQueueTransactions waitingQueue = null;
                    // Throws once the listener is stopped, and the outer catch turns that into
                    // closing the listener and leaving the loop.
                    var context = await m_listener.GetContextAsync();
                    var remoteClientEndPoint = context.Request.RemoteEndPoint;
                    // Shared with the queue: after three minutes Pop returns empty, which ends the
                    // response and closes the connection with the message "Timeout connection".
                    var timeoutTokenSource = new CancellationTokenSource(new TimeSpan(0,3,0));
                    Task task = Task.Factory.StartNew(() =>
                    {                        
                        try
                        {
                            // Other paths, including "/transactions/" with a trailing slash, fall
                            // through and only get the response closed.
                            if (context.Request.Url.AbsolutePath.ToLower() == "/transactions")
                            {
                                string[] queryKeys = context.Request.QueryString.AllKeys;                          
                                // The key match is case-sensitive. Without it, the throw below
                                // reaches closeConnection with an empty terminal id and no queue,
                                // so only OnClientDisconnected is raised.
                                string terminalIdKey = queryKeys.Where(o => o == "terminalId").FirstOrDefault();
                                if (terminalIdKey == null)
                                {
                                    throw new Exception("terminalId parameter cannot be empty");
                                }                          

                                terminalId = context.Request.QueryString[terminalIdKey];                               
                                lock (m_transactions)
                                {
                                    waitingQueue = new WaitingQueueTransactions(timeoutTokenSource, 5);
                                    m_transactions[terminalId] = new Tuple<HttpListenerContext, WaitingQueueTransactions>(context, waitingQueue);
                                }

                                OnClientConnected(remoteClientEndPoint, terminalId);
                                createResponse(context,waitingQueue);                         
                                closeConnection(remoteClientEndPoint, terminalId, waitingQueue, "Timeout connection");                               
                            }
                        }
                        catch (Exception e)
                        {
                            closeConnection(remoteClientEndPoint, terminalId, waitingQueue, e.Message);
                        }                        
                        finally
                        {
                            // Runs for every request, ending the HTTP response after the stream
                            // stops or fails.
                            context.Response.Close();
                        }
                    });
                }
            }
            catch
            {
                m_listener.Close();
            }
        }

        private void closeConnection(IPEndPoint remoteEndPoint, string terminalId, WaitingQueueTransactions waitingQueue, string exMessage)
        {
            lock (m_transactions)
            {            
                // A terminal that has connected again owns the entry now; this connection
                // removes only its own entry and disposes its own queue.
                if (!string.IsNullOrEmpty(terminalId) && m_transactions.ContainsKey(terminalId) && m_transactions[terminalId].Item2 == waitingQueue)
                {
                    m_transactions.Remove(terminalId);
                }
                if (waitingQueue != null)
                {
                    waitingQueue.Dispose();
                }
                OnClientDisconnected(remoteEndPoint, terminalId, exMessage);
            }
        }

        private static byte[] createSendMessage(string data)
        {
            // Server-Sent Events framing: "abc" becomes "data: abc\r\n\r\n", and the empty
            // keep-alive string becomes an empty event.
            return Encoding.UTF8.GetBytes("data: " + data + "\r\n\r\n");
        }

        private void createResponse(HttpListenerContext context, WaitingQueueTransactions queue)
        {       
            try
            {
                context.Response.ContentType = "text/event-stream; charset=" + Encoding.UTF8.WebName;
                while (true)
                {                
                    // Blocks until something is pushed or the timeout fires; an empty batch, as
                    // the timeout gives, ends the loop.
                    var result = queue.Pop();
                    if (result.Any())
                    {
                        foreach (var o in result)
                        {
                            var sendMessageData = createSendMessage(o);
                            context.Response.OutputStream.Write(sendMessageData, 0, sendMessageData.Length);
                        }
                        context.Response.OutputStream.Flush(); 
                    }  
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // A gone client makes writes fail. Blocking the queue lets producers waiting in
                // Push go through instead of waiting for a Pop that will not come.
                queue.SetBlock();
                throw;
            }
        }
    }
}
