/*
 * Helpers for raising events and running delegates. The Call overloads invoke a handler only when
 * it is non-null, and the BeginInvoke overloads all go through DoBeginInvoke. DoBeginInvoke
 * marshals to an ISynchronizeInvoke target when one is given or found and it requires invoking,
 * and otherwise runs the delegate at once on the calling thread. Passing the event field as an
 * argument copies the current delegate reference, so the null check and the call see the same
 * subscribers.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc
{
    public static class CSU
    {
        public static void Call(object sender, EventHandler handler)
        {
            Call(sender, handler, EventArgs.Empty);
        }

        public static void Call(object sender, EventHandler handler, EventArgs argument)
        {
            if (handler != null)
            {
                handler.Invoke(sender, argument);
            }
        }

        /// <summary>
        /// Typed form used for events that carry custom EventArgs, such as errors and data reads.
        /// </summary>
        public static void Call<T>(object sender, EventHandler<T> handler, T argument) where T : EventArgs
        {
            if (handler != null)
            {
                handler.Invoke(sender, argument);
            }
        }

        /// <summary>
        /// Wraps the plain value in ContainingEventArgs before invoking.
        /// </summary>
        public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
        {
            if (handler != null)
            {
                handler.Invoke(sender, new ContainingEventArgs<T>(argument));
            }
        }

        public static void BeginInvoke<T>(Action<T> del, T param)
        {
            // The null synchronizer makes DoBeginInvoke fall back to the delegate's own target.
            BeginInvoke(null, del, param);
        }

        public static void BeginInvoke(Action del)
        {
            DoBeginInvoke(null, del, null);
        }

        public static void BeginInvoke(ISynchronizeInvoke synchronize, Action del)
        {
            DoBeginInvoke(synchronize, del, null);
        }

        public static void BeginInvoke<T>(ISynchronizeInvoke synchronize, Action<T> del, T param)
        {
            DoBeginInvoke(synchronize, del, new object[] { param });
        }

        public static void BeginInvoke<T1, T2>(ISynchronizeInvoke synchronize, Action<T1, T2> del, T1 param1, T2 param2)
        {
            DoBeginInvoke(synchronize, del, new object[] { param1, param2 });
        }

        public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, object[] args)
        {
            if (del != null)
            {
                if (synchronize == null)
                {
                    // With no target given, the object the delegate belongs to is used when it
                    // implements ISynchronizeInvoke, such as a Windows Forms control.
                    synchronize = del.Target as ISynchronizeInvoke;
                }

                if (synchronize != null && synchronize.InvokeRequired)
                {
                    // Queued asynchronously on the target's thread; the result is neither awaited
                    // nor read.
                    synchronize.BeginInvoke(del, args);
                }
                else
                {
                    // Runs synchronously on the calling thread; an exception thrown by the
                    // delegate arrives wrapped in TargetInvocationException.
                    del.DynamicInvoke(args);
                }
            }
        }
    }
}
