/*
 * Wraps a single value of any type in EventArgs so that handlers can read it through Data, and
 * ToString forwards to that value.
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
}
