/*
 * The Call overloads raise an event only when a handler is attached, so raising an event with no
 * subscribers does nothing. The BeginInvoke overloads run a delegate on its owner's thread when
 * that is needed. They look for an owner given explicitly or a delegate target that implements
 * ISynchronizeInvoke. Otherwise the delegate runs at once on the calling thread.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc
{
	public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);

	public static class CSU
	{
		public static void Call(object sender, EventHandler handler)
		{
			Call(sender, handler, EventArgs.Empty);
		}

		public static void Call(object sender, EventHandler handler, EventArgs argument)
		{
			// The handler arrives as a parameter, so a concurrent unsubscribe cannot make it null
			// between this check and the call.
			if (handler != null)
				handler(sender, argument);
		}

		public static void Call<T>(object sender, EventHandler<T> handler, T argument)
			where T : EventArgs
		{
			if (handler != null)
				handler(sender, argument);
		}

		/// <summary>
		/// Wraps the raw argument in ContainingEventArgs before calling.
		/// </summary>
		public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
		{
			if (handler != null)
				handler(sender, new ContainingEventArgs<T>(argument));
		}

		/// <summary>
		/// Passes null as the owner, so DoBeginInvoke looks for one on the delegate's target.
		/// </summary>
		public static void BeginInvoke<T>(Action<T> del, T param)
		{ BeginInvoke(null, del, param); }
		public static void BeginInvoke(Action del)
		{ DoBeginInvoke(null, del, null); }
		public static void BeginInvoke(ISynchronizeInvoke synchronize, Action del)
		{ DoBeginInvoke(synchronize, del, null); }
		public static void BeginInvoke<T>(ISynchronizeInvoke synchronize, Action<T> del, T param)
		{ DoBeginInvoke(synchronize, del, new object[] { param }); }
		public static void BeginInvoke<T1, T2>(ISynchronizeInvoke synchronize, Action<T1, T2> del, T1 param1, T2 param2)
		{ DoBeginInvoke(synchronize, del, new object[] { param1, param2 }); }

		/// <summary>
		/// Uses the delegate's target as the owner when none is given. It queues the call
		/// asynchronously only when the owner reports InvokeRequired, and otherwise runs it here
		/// through DynamicInvoke. Exceptions from that direct call go back to the caller, and a
		/// null delegate is ignored.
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
