/*
 * Generic event arguments that carry one value of type T, with a matching handler delegate.
 * ToString forwards to the value and throws when it is null.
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
}
