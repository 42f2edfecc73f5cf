/*
 * Event arguments that carry one value of any type, with a matching handler delegate; CSU.Call
 * wraps the value when raising.
 */
using System;

namespace DRAREREX.Misc
{
    public class ContainingEventArgs<T> : EventArgs
    {
        #region ctors

        public ContainingEventArgs(T data)
        {
            Data = data;
        }

        #endregion
        #region Properties

        public T Data { get; private set; }

        #endregion
        #region Overrides

        public override string ToString()
        {
            // The text of the event is the text of the carried value.
            return Data.ToString();
        }

        #endregion
    }

    public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);
}
