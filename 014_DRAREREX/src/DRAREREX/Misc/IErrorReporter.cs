/*
 * Contract for components that report errors through an event carrying the exception instead of
 * throwing it.
 */
using System;

namespace DRAREREX.Misc
{
    public interface IErrorReporter
    {
        event ContainingEventHandler<Exception> OnError;
    }
}
