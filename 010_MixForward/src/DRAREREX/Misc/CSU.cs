/*
 * Raises events only when someone is subscribed, and runs delegates on the thread of a
 * synchronizing object when one is needed.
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
			// The caller passes the handler as an argument, so this copy cannot become null
			// between the check and the call.
			if (handler != null)
				handler(sender, argument);
		}

		public static void Call<T>(object sender, EventHandler<T> handler, T argument)
			where T: EventArgs
		{
			if (handler != null)
				handler(sender, argument);
		}

		/// <summary>
		/// Wraps the bare value in ContainingEventArgs, so senders raise OnError with just the
		/// exception.
		/// </summary>
		public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
		{
			if (handler != null)
				handler(sender, new ContainingEventArgs<T>(argument));
		}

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

		/// <summary>
		/// Without an explicit synchronizer, the delegate's target is used if it implements
		/// ISynchronizeInvoke, as a Windows Forms control does. The call is queued to that thread
		/// only when InvokeRequired; otherwise it runs synchronously on the calling thread.
		/// </summary>
		public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, object[] args)
		{
			if (del != null)
			{
				if (synchronize == null)
					synchronize = del.Target as ISynchronizeInvoke;
				if (synchronize != null && synchronize.InvokeRequired)
					synchronize.BeginInvoke(del, args);
				else
					del.DynamicInvoke(args);
			}
		}
	}

}
