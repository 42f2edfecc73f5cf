/*
 * Wraps a single value of any type in EventArgs so that an event can carry one typed payload,
 * which handlers read back through Data.
 */
using System;

namespace DRAREREX.Misc
{
	public class ContainingEventArgs<T> : EventArgs
	{
		public ContainingEventArgs(T data)
		{
			Data = data;
		}

		public T Data { get; private set; }

		public override string ToString()
		{
			return (Data.ToString());
		}
	}

	public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);
}
