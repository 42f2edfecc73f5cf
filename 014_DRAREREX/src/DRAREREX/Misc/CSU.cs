/*
 * Raises events and runs delegates with null checks. Call takes the handler as a parameter, so the
 * value tested for null is the same one invoked, even if a subscriber is removed meanwhile.
 * DoBeginInvoke marshals a delegate onto the thread of an ISynchronizeInvoke when that object says
 * it is needed, and otherwise runs it synchronously on the calling thread.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc
{
    public static class CSU
    {
        #region Call

        public static void Call(object sender, EventHandler handler)
        {
            Call(sender, handler, EventArgs.Empty);
        }

        public static void Call(object sender, EventHandler handler, EventArgs argument)
        {
            if (handler != null)
            {
                handler(sender, argument);
            }
        }

        public static void Call<T>(object sender, EventHandler<T> handler, T argument)
            where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, argument);
            }
        }

        public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
        {
            if (handler != null)
            {
                // Wraps the raw value so ContainingEventHandler subscribers receive it as Data.
                handler(sender, new ContainingEventArgs<T>(argument));
            }
        }

        #endregion

        #region BeginInvoke

        public static void BeginInvoke<T>(Action<T> del, T param)
        {
            // With no synchronizing object given, DoBeginInvoke tries the delegate's target next.
            BeginInvoke<T>(null, del, param);
        }

        public static void BeginInvoke(Action del)
        {
            // Null args suit a parameterless delegate.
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
                    // If the delegate is an instance method of an ISynchronizeInvoke object, such
                    // as a WinForms control, that object's thread is used.
                    synchronize = del.Target as ISynchronizeInvoke;
                }
                if (synchronize != null && synchronize.InvokeRequired)
                {
                    // Queued without waiting, so exceptions from the delegate don't reach this
                    // caller.
                    synchronize.BeginInvoke(del, args);
                }
                else
                {
                    // Runs on the current thread; DynamicInvoke wraps any exception the delegate
                    // throws in TargetInvocationException.
                    del.DynamicInvoke(args);
                }
            }
        }

        #endregion
    }
}
