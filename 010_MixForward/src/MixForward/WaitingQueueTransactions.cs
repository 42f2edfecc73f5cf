/*
 * Hands strings from producers to one streaming consumer in batches. m_pushAllowedEvent starts
 * signalled and each Push uses it up, while Pop signals it again after draining the list, so a
 * producer waits for the consumer to empty the list before adding the next item. The shared
 * cancellation token ends both waits: a Push that times out drops its item, and a Pop that times
 * out returns an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MixForward
{
    public class WaitingQueueTransactions : IDisposable
    {
        private List<string> m_waitingTransactions = new List<string>();

        private readonly AutoResetEvent m_pushedEvent = new AutoResetEvent(false);

        private readonly AutoResetEvent m_pushAllowedEvent = new AutoResetEvent(true);

        private CancellationTokenSource m_timeoutTokenSource;

        private Timer _timer;

        private bool block;

        public WaitingQueueTransactions(CancellationTokenSource timeoutTokenSource, int keepAliveSeconds)
        {
            m_timeoutTokenSource = timeoutTokenSource;
            // Pushes an empty string every keepAliveSeconds, starting one period after
            // construction, so the consumer wakes and writes regularly; Dispose stops it.
            _timer = new Timer((o) =>
            {
                keepAlive();
            }, null, TimeSpan.FromSeconds(keepAliveSeconds), TimeSpan.FromSeconds(keepAliveSeconds));
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void keepAlive()
        {
            this.Push(string.Empty);
        }

        public void Push(string transaction)
        {
            // Once blocked, the event is signalled before and after the wait, so pushes no longer
            // wait for Pop.
            if (block)
            {
                m_pushAllowedEvent.Set();
            }
            if (WaitHandle.WaitAny(new[] { m_pushAllowedEvent, m_timeoutTokenSource.Token.WaitHandle }) == 0)
            {
                lock (m_waitingTransactions)
                {
                    m_waitingTransactions.Add(transaction);
                }
                m_pushedEvent.Set();
            }
            if (block)
            {
                m_pushAllowedEvent.Set();
            }
        }

        public string[] Pop()
        {
            string[] results = new string[0];
            if (WaitHandle.WaitAny(new[] { m_pushedEvent, m_timeoutTokenSource.Token.WaitHandle }) == 0)
            {
                lock (m_waitingTransactions)
                {
                    if (m_waitingTransactions.Any())
                    {
                        results = m_waitingTransactions.ToArray();
                        m_waitingTransactions.Clear();
                    }
                }
                m_pushAllowedEvent.Set();
            }

            return results;
        }

        public void SetBlock()
        {
            block = true;
            m_pushAllowedEvent.Set();
        }
    }
}
