/*
 * Raises events and runs delegates only when one is attached, so callers need no null checks of
 * their own. The Call overloads invoke a handler at once on the calling thread, and the
 * ContainingEventHandler form first wraps its argument in ContainingEventArgs. The BeginInvoke
 * overloads pack their parameters into an object array, and all of them go through DoBeginInvoke,
 * which decides which thread runs the delegate.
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
			BeginInvoke<T>(null, del, param);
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

		/// <summary>
		/// When no synchronizer is passed, the delegate's own target is tried, so a method of a
		/// control can marshal itself. If InvokeRequired is true, the call is queued and this
		/// method returns at once. Otherwise the delegate runs on the calling thread before the
		/// method returns. A null delegate does nothing.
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
