/*
 * Helpers for raising events and running delegates. The Call overloads invoke a handler only when
 * it is non-null, synchronously on the caller's thread, so exceptions from handlers reach the
 * caller. The BeginInvoke overloads all lead to DoBeginInvoke, which marshals to an
 * ISynchronizeInvoke target when that target requires it and otherwise runs the delegate at once.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Wraps any value as event data so that ContainingEventHandler&lt;T&gt; can carry payloads
    /// that do not derive from EventArgs.
    /// </summary>
    public class ContainingEventArgs<T>:EventArgs
    {
        public ContainingEventArgs(T data)
        {
            Data = data;
        }

        public T Data
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return Data.ToString();
        }
    }

    public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);


    /// <summary>
    /// CatchingSafety CASE - CATCHING, SAFETY, USABILITY, COMPOSABILITY and EXTENDABILITY
    /// </summary>
    public static class CSU
    {
        //без аргументов
        public static void Call(object sender, EventHandler handler)
        {
            Call(sender, handler, EventArgs.Empty);
        }

        // с выбрасыванием EventArgs
        public static void Call(object sender,EventHandler handler, EventArgs argument)
        {
            // The handler arrives as a parameter, so the caller reads the event's subscriber list
            // once, and it cannot become null between this check and the call.
            if(handler != null)
            {
                handler(sender, argument);
            }
        }

        // с выбрасыванием пользовательских аргументов
        public static void Call<T>(object sender, EventHandler<T> handler, T argument)
            where T:EventArgs
        {
            if (handler != null)
            {
                handler(sender, argument);
            }
        }

        // с выбрасыванием уловленного события
        public static void Call<T>(object sender,ContainingEventHandler<T> handler, T argument)
        {
            if(handler != null)
            {
                // The raw argument is wrapped here, so callers pass the value itself rather than a
                // ContainingEventArgs.
                handler(sender, new ContainingEventArgs<T>(argument));
            }
        }
        /// <summary>
        /// Простой вызов делегата в потоке пула. Нет обработки исключений 
        /// </summary>
        public static void BeginInvoke<T>(Action<T> del, T param)
        {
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

        public static void BeginInvoke<T1,T2>(ISynchronizeInvoke synchronize, Action<T1,T2> del, T1 param1, T2 param2)
        {
            DoBeginInvoke(synchronize, del, new object[] { param1, param2 });
        }

        public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, object[] args)
        {
            if (del != null)
            {
                if(synchronize == null)
                {
                    // With no explicit target, a delegate whose Target implements
                    // ISynchronizeInvoke, such as a method on a Windows Forms control, is
                    // marshalled to that object's thread.
                    synchronize = del.Target as ISynchronizeInvoke;    
                }
                
                if (synchronize != null && synchronize.InvokeRequired)
                {
                    // Queues the call and returns without waiting for it to run.
                    synchronize.BeginInvoke(del, args);
                }
                else
                {
                    // Runs on the current thread; DynamicInvoke wraps exceptions thrown by the
                    // delegate in TargetInvocationException, and null args suits the parameterless
                    // overloads.
                    del.DynamicInvoke(args);
                }
            }
        }
    }
}
