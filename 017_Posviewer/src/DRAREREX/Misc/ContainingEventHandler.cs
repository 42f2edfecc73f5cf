using System;
using DRAREREX.Misc;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Delegate for events carrying a value of type T
    /// </summary>
    public delegate void ContainingEventHandler<T>(Object sender, ContainingEventArgs<T> e);
}
