using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MixForward
{
    public class WaitingQueueTransactions : IDisposable
    {
        private List<string> m_waitingTransactions = new List<string>();

        private readonly AutoResetEvent m_event = new AutoResetEvent(false);

        private readonly AutoResetEvent m_event2 = new AutoResetEvent(true);

        private CancellationTokenSource m_timeoutTokenSource;

        private Timer _timer;

        private bool block;

        public WaitingQueueTransactions(CancellationTokenSource timeoutTokenSource, int keepAliveSeconds)
        {
            m_timeoutTokenSource = timeoutTokenSource;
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
            if (block)
            {
                m_event2.Set();
            }
            if (WaitHandle.WaitAny(new[] { m_event2, m_timeoutTokenSource.Token.WaitHandle }) == 0)
            {
                lock (m_waitingTransactions)
                {
                    m_waitingTransactions.Add(transaction);
                }
                m_event.Set();
            }
            if (block)
            {
                m_event2.Set();
            }
        }

        public string[] Pop()
        {
            string[] results = new string[0];
            if (WaitHandle.WaitAny(new[] { m_event, m_timeoutTokenSource.Token.WaitHandle }) == 0)
            {
                lock (m_waitingTransactions)
                {
                    if (m_waitingTransactions.Any())
                    {
                        results = m_waitingTransactions.ToArray();
                        m_waitingTransactions.Clear();
                    }
                }
                m_event2.Set();
            }

            return results;
        }

        public void SetBlock()
        {
            block = true;
            m_event2.Set();
        }
    }
}
