/*
 * Helpers for raising events and running delegates: the Call overloads skip null handlers, and the
 * BeginInvoke overloads funnel into DoBeginInvoke, which marshals to a synchronizing object's
 * thread when needed.
 */
using System;
using System.ComponentModel;

namespace DRAREREX.Misc {
	public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);

	/// <summary>
	/// Wraps a single value so it can travel through ContainingEventHandler; Call&lt;T&gt; builds
	/// it from the raw argument.
	/// </summary>
	public class ContainingEventArgs<T> : EventArgs {
		public ContainingEventArgs(T data) {
			Data = data;
		}

		public T Data {
			get;
			private set;
		}

		public override string ToString() {
			return Data.ToString();
		}
	}

	public static class CSU {
		public static void Call(object sender, EventHandler handler) {
			Call(sender, handler, EventArgs.Empty);
		}

		public static void Call(object sender, EventHandler handler, EventArgs argument) {
			if (handler != null) {
				handler(sender, argument);
			}
		}

		public static void Call<T>(object sender, EventHandler<T> handler, T argument) where T : EventArgs {
			if (handler != null) {
				handler(sender, argument);
			}
		}

		public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument) {
			if (handler != null) {
				handler(sender, new ContainingEventArgs<T>(argument));
			}
		}

		public static void BeginInvoke<T>(Action<T> del, T param) {
			BeginInvoke<T>(null, del, param);
		}

		public static void BeginInvoke(Action del) {
			DoBeginInvoke(null, del, null);
		}

		public static void BeginInvoke(ISynchronizeInvoke synchronize, Action del) {
			DoBeginInvoke(synchronize, del, null);
		}

		public static void BeginInvoke<T>(ISynchronizeInvoke synchronize, Action<T> del, T param) {
			DoBeginInvoke(synchronize, del, new object[] { param });
		}

		public static void BeginInvoke<T1, T2>(ISynchronizeInvoke synchronize, Action<T1, T2> del, T1 param1, T2 param2) {
			DoBeginInvoke(synchronize, del, new object[] { param1, param2 });
		}

		/// <summary>
		/// When no synchronizing object is passed, the delegate's target is tried; if neither
		/// requires invoking, the delegate runs synchronously on the calling thread, so callers
		/// cannot rely on asynchrony.
		/// </summary>
		public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, object[] args) {
			if (del != null) {
				if (synchronize == null) {
					synchronize = del.Target as ISynchronizeInvoke;
				}
				if ((synchronize != null) && (synchronize.InvokeRequired)) {
					synchronize.BeginInvoke(del, args);
				} else {
					// DynamicInvoke wraps any exception thrown by the delegate in a
					// TargetInvocationException.
					del.DynamicInvoke(args);
				}
			}
		}

	}
}
