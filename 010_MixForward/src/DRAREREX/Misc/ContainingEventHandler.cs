/*
 * An event argument that carries a single value of any type, its handler delegate, and an
 * interface for classes that report errors through such an event.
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
			return Data.ToString();
		}
	}

	public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);

	public interface IErrorReporter
	{
		event ContainingEventHandler<Exception> OnError;
	}
}
