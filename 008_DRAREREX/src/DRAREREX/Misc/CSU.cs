/*
 * Helpers for raising events and running delegates. ContainingEventArgs wraps a single value for
 * ContainingEventHandler, and CSU.Call raises an event only when it has subscribers. The
 * BeginInvoke overloads all funnel into DoBeginInvoke, which marshals the call to an
 * ISynchronizeInvoke when one is given or is found as the delegate's target. When no marshaling is
 * needed, the delegate runs synchronously on the caller's thread.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc
{
	/// <summary>
	/// This class defines the argument of the containing event.
	/// </summary>
	public class ContainingEventArgs<T>: EventArgs
	{
		public ContainingEventArgs(T data)
		{
			Data = data;
		}

		/// <summary>
		/// Gets the event's parameter.
		/// </summary>
		public T Data { get; private set; }

        /// <summary>
        /// Readable representation.
        /// </summary>
        /// <returns>Object as a string.</returns>
        public override string ToString()
        {
            return Data.ToString();
        }
	}

	/// <summary>
	/// This is the utility class to manage event invocations safely.
	/// </summary>
	public static class CSU
	{
		/// <summary>
		/// Calls an event safely.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="handler">The event source.</param>
		public static void Call(object sender, EventHandler handler)
		{
			Call(sender, handler, EventArgs.Empty);
		}

		/// <summary>
		/// Calls an event safely.
		/// </summary>
		/// <param name="sender">The event's sender.</param>
		/// <param name="handler">The event source.</param>
		/// <param name="argument">The event's argument.</param>
		public static void Call(object sender, EventHandler handler, EventArgs argument)
		{
			// Because the handler arrives as a parameter, the null test and the call use the same
			// delegate instance even if subscribers change meanwhile; an exception from one
			// subscriber stops the ones after it.
			if(handler != null)
				handler(sender, argument);
		}

		/// <summary>
		/// Calls an event safely.
		/// </summary>
		/// <typeparam name="T">The event's delegate.</typeparam>
		/// <param name="sender">The event's sender.</param>
		/// <param name="handler">The event source.</param>
		/// <param name="argument">The event's argument.</param>
		public static void Call<T>(object sender, EventHandler<T> handler, T argument)
			where T : EventArgs
		{
			if(handler != null)
				handler(sender, argument);
		}

		/// <summary>
		/// Calls an event safely.
		/// </summary>
		/// <typeparam name="T">The event's data.</typeparam>
		/// <param name="sender">The event's sender.</param>
		/// <param name="handler">The event source.</param>
		/// <param name="argument">The event's argument.</param>
		public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
		{
			// The raw value is wrapped in ContainingEventArgs so handlers read it through Data.
			if(handler != null)
				handler(sender, new ContainingEventArgs<T>(argument));
		}

		/// <summary>
		/// Creates a discrete thread for delegate execution.
		/// </summary>
		public static void BeginInvoke<T>(Action<T> del, T param)
		{
			// The null first argument selects the ISynchronizeInvoke overload, leaving
			// DoBeginInvoke to look at the delegate's target.
			BeginInvoke(null, del, param);
		}

		/// <summary>
		/// Creates a discrete thread for delegate execution.
		/// </summary>
		public static void BeginInvoke(Action del)
		{
			DoBeginInvoke(null, del, null);
		}

		/// <summary>
		/// Creates a discrete thread for delegate execution.
		/// </summary>
		public static void BeginInvoke(ISynchronizeInvoke synchronize, Action del)
		{
			DoBeginInvoke(synchronize, del, null);
		}

		/// <summary>
		/// Creates a discrete thread for delegate execution.
		/// </summary>
		public static void BeginInvoke<T>(ISynchronizeInvoke synchronize, Action<T> del, T param)
		{
			// Parameters are boxed into an array in declaration order, as DynamicInvoke and
			// ISynchronizeInvoke.BeginInvoke expect.
			DoBeginInvoke(synchronize, del, new object[] { param });
		}

		/// <summary>
		/// Creates a discrete thread for delegate execution.
		/// </summary>
		public static void BeginInvoke<T1,T2>(ISynchronizeInvoke synchronize, Action<T1,T2> del, T1 param1, T2 param2)
		{
			DoBeginInvoke(synchronize, del, new object[] { param1,param2 });
		}

		/// <summary>
		/// Perform the execution on delegate execution.
		/// </summary>
		/// <param name="synchronize">An object whose execute routine will be used to do multi-threaded invocation synchronyzation</param>
		/// <param name="del">A delegate to be executed.</param>
		/// <param name="args">Arguments.</param>
		public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, object[] args)
		{
			if(del != null)
			{
				// An explicit synchronize object wins; otherwise a delegate bound to an
				// ISynchronizeInvoke instance, such as a WinForms control, uses that instance.
				if(synchronize == null)
					synchronize = del.Target as ISynchronizeInvoke;
				// BeginInvoke queues the call without waiting, while DynamicInvoke runs it now and
				// wraps any thrown exception in TargetInvocationException.
				if(synchronize != null && synchronize.InvokeRequired)
					synchronize.BeginInvoke(del, args);
				else
					del.DynamicInvoke(args);
			}
		}
	}

	public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);
}
