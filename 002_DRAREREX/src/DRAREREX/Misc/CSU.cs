/*
 * Helpers for raising events without a null check at each call site, and for running delegates on
 * the thread that owns a synchronizing object when one is available. ContainingEventArgs wraps any
 * value so that a plain event signature can carry it; the serializers use this to report
 * exceptions through IErrorReporter.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc
{
    public class ContainingEventArgs<T> : EventArgs
    {
        public ContainingEventArgs(T data) { Data = data; }
        public T Data { get; private set; }
        /// <summary>
        /// Throws a NullReferenceException when Data is null.
        /// </summary>
        public override string ToString() { return Data.ToString(); }
    }

    // Обертка с безопасным вызовом событий
    public static class CSU
    {
        public static void Call(object sender, EventHandler handler)
        {
            Call(sender, handler, EventArgs.Empty);
        }

        public static void Call(object sender, EventHandler handler, EventArgs argument)
        {
            // The handler is read once into the parameter, so a subscriber removed after the call
            // starts cannot cause a call through null.
            if (handler != null)
                handler(sender, argument);
        }

        public static void Call<T>(object sender, EventHandler<T> handler, T argument) where T : EventArgs
        {
            if (handler != null)
                handler(sender, argument);
        }

        public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
        {
            if (handler != null)
                handler(sender, new ContainingEventArgs<T>(argument));
        }

        public static void BeginInvoke<T>(Action<T> del, T param)
        {
            // Passing null as the synchronizer selects the overload below, which lets
            // DoBeginInvoke fall back to the delegate's target.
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
            DoBeginInvoke(synchronize, del, param);
        }

        public static void BeginInvoke<T1, T2>(ISynchronizeInvoke synchronize, Action<T1, T2> del, T1 param1, T2 param2)
        {
            DoBeginInvoke(synchronize, del, param1, param2);
        }

        public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, params object[] args)
        {
            if (del != null)
            {
                // Without an explicit synchronizer, the delegate's target object is used if it
                // implements ISynchronizeInvoke, as a Windows Forms control does.
                if (synchronize == null) synchronize = del.Target as ISynchronizeInvoke;
                // BeginInvoke queues the call on the owner's thread and returns at once. Otherwise
                // DynamicInvoke runs the delegate synchronously on the caller's thread, and any
                // exception it throws arrives wrapped in TargetInvocationException.
                if (synchronize != null && synchronize.InvokeRequired)
                    synchronize.BeginInvoke(del, args);
                else
                    del.DynamicInvoke(args);
            }
        }
    }

    /// <summary>
    /// Handler signature for events whose argument carries a value of type T in Data.
    /// </summary>
    public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);

    public interface IErrorReporter
    {
        event ContainingEventHandler<Exception> OnError;
    }
}
