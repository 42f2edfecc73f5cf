/*
 * Reads messages from each configured message queue and raises OnDataReceived with the body bytes
 * and the queue's terminal. Start opens every queue through startQueue, which issues one
 * asynchronous receive or cursor peek. onReceiveCompleted handles that operation and calls
 * startQueue again, forming a loop per queue. A per-queue Timer restarts the queue after
 * ReconnectTimeout seconds by disposing and recreating it. Queues, cursors and timers are touched
 * only under lock(_queues), and a Guid per queue lets completions from a disposed queue be
 * ignored.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Messaging;
using System.IO;

using log4net;
using log4net.Util;

using DRAREREX.Misc;
using ForwardContracts;

namespace MixForward
{
    internal class MSMQServer : IServer, IErrorReporter
    {
        private const string MSMQ = "MSMQ";
        private const string NAME = "MSMQ server";
        /// <summary>
        /// Seconds-to-milliseconds multiplier for Timer.Change.
        /// </summary>
        private const int MILLISECONDS = (int)1e3;

        /// <summary>
        /// Window before Start in which already-arrived messages are still delivered, unless
        /// NoTimeFilter is set.
        /// </summary>
        private static readonly TimeSpan RECENT_TIMEOUT = new TimeSpan(0, 1, 0);

        private MSMQSettings _settings;

        private Dictionary<string, QueueData>   _queues  = new Dictionary<string, QueueData>();
        /// <summary>
        /// stopQueue removes only _queues entries, so a restarted queue keeps its filter and its
        /// record of delivered messages.
        /// </summary>
        private Dictionary<string, QueueFilter> _filters = new Dictionary<string, QueueFilter>();
        /// <summary>
        /// Lower bound on ArrivedTime for delivery, fixed at each Start.
        /// </summary>
        private DateTime _receiveTime;
        
        public MSMQServer(MSMQSettings settings)
        {
            _settings = ParameterHelper.CheckNull(settings);
        }

        #region IServer Implementation
        public string Name {
            get { return NAME; }
        }
        public bool Start()
        {
            // Stops first so a repeated Start does not leave earlier queues, cursors or timers
            // running.
            Stop();

            try
            {
                lock(_queues)
                {
                    // Example: a Start at 10:05:00 accepts messages that arrived at 10:04:00 or
                    // later; with NoTimeFilter every message qualifies.
                    _receiveTime = _settings.NoTimeFilter ? DateTime.MinValue : DateTime.Now - RECENT_TIMEOUT;

                    foreach ( MSMQQueue q in _settings.Queues )
                    {
                        startQueue(q.Path);
                    }
                    CSU.Call(this, OnClientConnected, new ServerEventArgs( MSMQ, MSMQ ));

                    return true;
                }
            }
            catch ( Exception ex )
            {
                onError( ex );
            }
            return false;
        }
        public void Stop()
        {
            try
            {
                lock(_queues)
                {
                    // Copies the keys because stopQueue removes entries from _queues during the
                    // loop.
                    var queues = new List<string>( _queues.Keys );
                    queues.ForEach(queue => stopQueue(queue));

                    CSU.Call(this, OnClientDisconnected, new ServerEventArgs(MSMQ, MSMQ));
                }
            }
            catch ( Exception ex )
            {
                onError( ex );
            }
        }
        public bool Send( string clientId, byte[] data )
        {
            onError( new Exception("Send operation is not implemented") );
            return false;
        }

        public event EventHandler<ServerEventArgs> OnClientConnected;
        public event EventHandler<ServerEventArgs> OnClientDisconnected;
        public event EventHandler<ServerDataEventArgs> OnDataReceived;
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            Stop();
        }
        #endregion

        #region IErrorReporter Implementation
        public event ContainingEventHandler<Exception> OnError;
        #endregion

        public override string ToString()
        {
            return Name;
        }

        private void onError( Exception ex )
        {
            CSU.Call(this, OnError, ex);
        }

        /// <summary>
        /// Creates the queue record on first use. ArrivedTime is added to the read filter because
        /// onReceiveCompleted and QueueFilter compare it. The timer starts disarmed. First throws
        /// InvalidOperationException when the name is not among the configured queue paths.
        /// </summary>
        private QueueData getData(string queueName)
        {
            QueueData result;
            if ( !_queues.TryGetValue( queueName, out result ) )
            {
                var queue = new MessageQueue(queueName);
                queue.MessageReadPropertyFilter.ArrivedTime = true;
                result = new QueueData()
                {
                    Queue = queue,
                    Timer = new Timer(new TimerCallback(onTimer), queueName, Timeout.Infinite, Timeout.Infinite)
                };
                result.Terminal = _settings.Queues.First(q => q.Path == queueName).Terminal;
                _queues[queueName] = result;
                if ( !_filters.ContainsKey( queueName ) )
                {
                    _filters[queueName] = new QueueFilter();
                }
            }
            return result;
        }

        private bool isQueueEmpty(MessageQueue queue)
        {
            try
            {
                // A zero-timeout Peek throws IOTimeout when the queue is empty, which maps to
                // true; other errors are rethrown. startQueue discards the result, so there the
                // call only surfaces errors when the queue cannot be read.
                queue.Peek(new TimeSpan(0));
            }
            catch ( MessageQueueException ex )
            {
                if ( ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout )
                {
                    return true;
                }
                throw;
            }
            return false;
        }

        private void startQueue(string queueName)
        {
            try
            {
                var data = getData( queueName );

                // The cursor and Guid are made once per record; because stopQueue discards the
                // record, every restart gets new ones.
                if ( data.Cursor == null )
                {
                    isQueueEmpty( data.Queue );
                    data.Cursor = data.Queue.CreateCursor();
                    data.Id = Guid.NewGuid();
                }

                // With no reconnect interval, each asynchronous operation waits up to one day.
                var timeout = _settings.ReconnectTimeout > 0 ? TimeSpan.FromSeconds(_settings.ReconnectTimeout) : TimeSpan.FromDays( 1 );

                var identity = new QueueIdentifier() { Id = data.Id, Name = data.Queue.Path };
                // With DeleteMessages, each message is removed as it is read; otherwise messages
                // are peeked through the cursor and stay in the queue. Current is used for the
                // first peek and Next once a message has been handled, so the cursor moves one
                // message per completion.
                if ( _settings.DeleteMessages )
                {
                    data.Queue.BeginReceive( timeout, identity, onReceiveCompleted );
                }
                else
                // For correct computer restart.
                {
                    data.Queue.BeginPeek(timeout, data.Cursor, data.Received ? PeekAction.Next : PeekAction.Current, identity, onReceiveCompleted);
                }
            }
            catch ( Exception ex )
            {
                onError( ex );
            }

            // The timer is armed even when starting the operation failed, so a failed queue is
            // retried after ReconnectTimeout seconds; with a zero or negative timeout it is not
            // retried.
            startTimer( queueName );
        }

        private void stopQueue(string queueName)
        {
            var data = getData( queueName );
            // Disposes the timer along with the queue. Removing the record means the next getData
            // builds a fresh queue, cursor, timer and Guid.
            data.Timer.Dispose();
            if ( data.Cursor != null )
            {
                data.Cursor.Dispose();
            }
            data.Queue.Dispose();
            _queues.Remove( queueName );
        }

        private void startTimer(string queueName)
        {
            // Example: a ReconnectTimeout of 30 arms a one-shot 30000 ms timer; zero or negative
            // leaves it disarmed.
            getData( queueName ).Timer.Change(_settings.ReconnectTimeout > 0 ? _settings.ReconnectTimeout * MILLISECONDS : Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// state is the queue path given when the timer was created.
        /// </summary>
        private void onTimer(object state)
        {
            lock(_queues)
            {
                // Recreating the queue gives it a new Guid, so the pending operation's completion
                // is later dropped in onReceiveCompleted.
                stopQueue( state as string );
                startQueue( state as string );
            }
        }

        private void onReceiveCompleted(IAsyncResult result)
        {
            lock(_queues)
            {
                var identity = result.AsyncState as QueueIdentifier;
                // An empty _queues means Stop has run, so late completions do nothing and start no
                // new operation.
                if ( string.IsNullOrEmpty( identity.Name ) || _queues.Count == 0 ) return;

                try
                {
                    var data = getData( identity.Name );
                    // This completion belongs to an earlier instance of the queue, which already
                    // has its own pending operation, so it returns without restarting.
                    if ( data.Id != identity.Id ) return;

                    // Set true only after the message is fully handled, so a failure never
                    // advances the cursor with Next.
                    data.Received = false;

                    var message = data.Queue.EndPeek(result);
                    // A message passes if it arrived no earlier than _receiveTime and its
                    // QueueFilter has not let it through before; the body is read as a
                    // MemoryStream.
                    if ( message.ArrivedTime >= _receiveTime && _filters[identity.Name].Filter(message) )
                    {
                        var stream = message.BodyStream as MemoryStream;
                        var buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, (int)stream.Length);

                       var info = new PluginAdditionalInfo() { Terminal = data.Terminal };
                       CSU.Call(this, OnDataReceived, new ServerDataEventArgs(MSMQ, MSMQ, buffer, info));
                    }

                    data.Received = true;
                }
                catch (Exception ex)
                {
                    // Any failure, including a timeout with no message, disposes the queue so the
                    // following startQueue rebuilds it with a fresh cursor.
                    stopQueue( identity.Name );

                    onError( ex );
                }
                // Runs after both success and failure, keeping one outstanding operation per
                // queue.
                startQueue( identity.Name );
            }
        }

        private class QueueData
        {
            public MessageQueue Queue;
            public Timer        Timer;
            public Cursor       Cursor;
            public bool         Received = false;
            public Guid         Id;
            public string       Terminal;
        }

        private class QueueIdentifier
        {
            public string Name;
            public Guid   Id;
        }

        /// <summary>
        /// Blocks repeats when a rebuilt peek cursor re-reads old messages. It keeps the newest
        /// ArrivedTime seen and the Ids of messages that share it. Example: A and B at 10:00:05
        /// pass, and a re-read of A at 10:00:05 is blocked. C at 10:00:06 passes and resets the
        /// list to C alone. Older messages are always blocked.
        /// </summary>
        private class QueueFilter
        {
            public bool Filter( Message msg )
            {
                if (msg.ArrivedTime > _receiveTime) {
                    // Time is changed. Message id's list should be rebuilt.
                    _ids.Clear();
                    _ids.Add(msg.Id);

                    _receiveTime = msg.ArrivedTime;

                    return true;
                }

                if (msg.ArrivedTime == _receiveTime) {
                    // Messages with same time. Check we don't have checked before
                    if (!_ids.Contains(msg.Id)) {
                        // This message was not checked. So store it and allow to pass
                        _ids.Add(msg.Id);
                        return true;
                    }
                }

                // We have checked this message. So block it.
                return false;
            }

            private DateTime _receiveTime = DateTime.MinValue;
            private List<String> _ids = new List<String>();
        } 
    }
}
