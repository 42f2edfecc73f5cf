/*
 * Stand-in for the framework's System.Messaging (the Microsoft Message Queuing client), which needs
 * the Windows queuing service and whose Mono copy lacks cursors. It holds only the members
 * MixForward's MSMQServer calls. A queue is a folder: its Path, with backslashes read as folder
 * separators, names the folder, relative paths resolved against the program's folder (so
 * ".\private$\q1" is <program folder>/private$/q1). Each file in it is one message: the file name
 * is the message Id, the content its body, the last-write time its ArrivedTime; messages are in
 * ArrivedTime order, then by name. Peek leaves a message's file, Receive deletes it. A sender drops
 * a file in (written elsewhere and moved in, so it appears whole). Waiting operations look at the
 * folder every 50 ms until a message is there or the timeout passes, which raises
 * MessageQueueException with IOTimeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Messaging
{
    public enum MessageQueueErrorCode
    {
        IOTimeout
    }

    public enum PeekAction
    {
        Current,
        Next
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(MessageQueueErrorCode code, string message)
            : base(message)
        {
            MessageQueueErrorCode = code;
        }

        public MessageQueueErrorCode MessageQueueErrorCode { get; private set; }
    }

    public class MessagePropertyFilter
    {
        public bool ArrivedTime { get; set; }
    }

    public class Message
    {
        internal Message(string id, DateTime arrivedTime, byte[] body)
        {
            Id = id;
            ArrivedTime = arrivedTime;
            BodyStream = new MemoryStream(body, false);
        }

        public string Id { get; private set; }
        public DateTime ArrivedTime { get; private set; }
        public Stream BodyStream { get; private set; }
    }

    /// <summary>
    /// A position in one queue: the message it last stood on, or none before the first peek.
    /// </summary>
    public class Cursor : IDisposable
    {
        internal Cursor()
        {
        }

        internal DateTime ArrivedTime;
        internal string Id;

        public void Dispose()
        {
        }
    }

    public class MessageQueue : IDisposable
    {
        private const int POLL_MS = 50;

        private readonly string _folder;
        private volatile bool _disposed;

        public MessageQueue(string path)
        {
            Path = path;
            _folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                path.Replace('\\', System.IO.Path.DirectorySeparatorChar)));
            MessageReadPropertyFilter = new MessagePropertyFilter();
        }

        public string Path { get; private set; }

        public MessagePropertyFilter MessageReadPropertyFilter { get; private set; }

        public Cursor CreateCursor()
        {
            return new Cursor();
        }

        public Message Peek(TimeSpan timeout)
        {
            return wait(timeout, () => first(null, false));
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject, AsyncCallback callback)
        {
            return start(timeout, stateObject, callback, () => receiveFirst());
        }

        public IAsyncResult BeginPeek(TimeSpan timeout, Cursor cursor, PeekAction action, object state, AsyncCallback callback)
        {
            return start(timeout, state, callback, () =>
            {
                // Current stays on the cursor's message while its file is there; Next, or a
                // Current whose message is gone, takes the first message after the cursor.
                var message = first(cursor, action == PeekAction.Current);
                if (message != null)
                {
                    cursor.ArrivedTime = message.ArrivedTime;
                    cursor.Id = message.Id;
                }
                return message;
            });
        }

        /// <summary>
        /// Ends a BeginPeek or a BeginReceive: the message, or the operation's exception.
        /// </summary>
        public Message EndPeek(IAsyncResult asyncResult)
        {
            var result = (QueueAsyncResult)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            if (result.Error != null)
                throw result.Error;
            return result.Message;
        }

        /// <summary>
        /// Pending operations end with ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
        }

        private IAsyncResult start(TimeSpan timeout, object state, AsyncCallback callback, Func<Message> take)
        {
            var result = new QueueAsyncResult(state);
            new Thread(() =>
            {
                try
                {
                    result.Message = wait(timeout, take);
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                result.Complete();
                if (callback != null)
                    callback(result);
            }) { IsBackground = true, Name = "Queue " + Path }.Start();
            return result;
        }

        private Message wait(TimeSpan timeout, Func<Message> take)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (_disposed)
                    throw new ObjectDisposedException(Path);
                var message = take();
                if (message != null)
                    return message;
                if (DateTime.UtcNow >= end)
                    throw new MessageQueueException(MessageQueueErrorCode.IOTimeout, "No message came within the timeout.");
                Thread.Sleep(POLL_MS);
            }
        }

        /// <summary>
        /// The message files of the queue in order; a missing folder is an empty queue.
        /// </summary>
        private List<FileInfo> files()
        {
            var folder = new DirectoryInfo(_folder);
            if (!folder.Exists)
                return new List<FileInfo>();
            return folder.GetFiles().OrderBy(f => f.LastWriteTime).ThenBy(f => f.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// The first message at (orAt) or after the cursor's position; with no cursor or one not
        /// yet placed, the first message of the queue. Null when there is none.
        /// </summary>
        private Message first(Cursor cursor, bool orAt)
        {
            foreach (var file in files())
            {
                if (cursor != null && cursor.Id != null)
                {
                    int order = file.LastWriteTime.CompareTo(cursor.ArrivedTime);
                    if (order == 0)
                        order = string.CompareOrdinal(file.Name, cursor.Id);
                    if (order < 0 || (order == 0 && !orAt))
                        continue;
                }
                var message = read(file);
                if (message != null)
                    return message;
            }
            return null;
        }

        private Message receiveFirst()
        {
            foreach (var file in files())
            {
                var message = read(file);
                if (message == null)
                    continue;
                file.Delete();
                return message;
            }
            return null;
        }

        /// <summary>
        /// Null when the file went away (taken by another reader) before it was read.
        /// </summary>
        private static Message read(FileInfo file)
        {
            try
            {
                return new Message(file.Name, file.LastWriteTime, File.ReadAllBytes(file.FullName));
            }
            catch (IOException)
            {
                return null;
            }
        }

        private class QueueAsyncResult : IAsyncResult
        {
            private readonly ManualResetEvent _done = new ManualResetEvent(false);

            public QueueAsyncResult(object state)
            {
                AsyncState = state;
            }

            public Message Message;
            public Exception Error;

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return _done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return _done.WaitOne(0); } }

            public void Complete()
            {
                _done.Set();
            }
        }
    }
}
