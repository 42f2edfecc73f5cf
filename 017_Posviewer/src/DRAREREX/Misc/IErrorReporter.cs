using System;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Interface for error reporting classes
    /// </summary>
    public interface IErrorReporter
    {
        /// <summary>
        /// Event which is risen when error occurs
        /// </summary>
        event ContainingEventHandler<Exception> OnError;
    }
}
