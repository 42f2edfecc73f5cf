/*
 * Declares a handler type whose arguments wrap one payload in ContainingEventArgs, and an
 * interface for types that report exceptions through such an event.
 */
namespace DRAREREX.Misc
{
    public delegate void ContainingEventHandler<T>(object sender, ContainingEventArgs<T> e);

    public interface IErrorReporter
    {
        /// <summary>
        /// Событие возниконовения ошибки.
        /// </summary>
        event ContainingEventHandler<System.Exception> OnError;
    }
}
