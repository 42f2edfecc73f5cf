/*
 * Static helpers for raising events and dispatching delegates. The Call overloads invoke a handler
 * only when it is non-null, so raising an event with no subscribers does nothing. The BeginInvoke
 * overloads pack their arguments into an object array and all end in DoBeginInvoke. That method
 * posts the delegate through an ISynchronizeInvoke whose InvokeRequired is true, or otherwise runs
 * it directly on the calling thread. When no synchronizer is passed, the delegate's target is
 * tried instead, so an instance method on an object implementing ISynchronizeInvoke is marshalled
 * automatically.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Класс методов-расширений для использования в событиях.
    /// </summary>
    public static class CSU
    {
        /// <summary>
        /// Вызывает обработчики события типа EventHandler.
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие.</param>
        /// <param name="handler">Обработчик события.</param>
        public static void Call(object sender, EventHandler handler)
        {
            // EventArgs.Empty is passed so handlers never receive a null argument.
            Call(sender, handler, EventArgs.Empty);
        }

        /// <summary>
        /// Вызывает обработчики события типа EventHandler.
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие.</param>
        /// <param name="handler">Обработчик события.</param>
        /// <param name="argument">Данные события.</param>
        public static void Call(object sender, EventHandler handler, EventArgs argument)
        {
            // The handler arrives as a parameter, so the null test and the invocation act on the
            // same delegate even if subscribers change meanwhile. An exception from one handler
            // propagates to the caller and stops the remaining handlers in the invocation list.
            if (null != handler)
            {
                handler.Invoke(sender, argument);
            }
        }

        /// <summary>
        /// Вызывает обработчики события типа определяемого EventHandler.
        /// </summary>
        /// <typeparam name="T">Тип данных события.</typeparam>
        /// <param name="sender">Объект, вызвавший событие.</param>
        /// <param name="handler">Обработчик события.</param>
        /// <param name="argument">Данные события.</param>
        public static void Call<T>(object sender, EventHandler<T> handler, T argument) where T : EventArgs
        {
            if (null != handler)
            {
                // The argument is passed as given, so a null argument reaches the handlers
                // unchanged.
                handler.Invoke(sender, argument);
            }
        }

        /// <summary>
        /// Вызывает обработчики события типа ContainingEventHandler.
        /// </summary>
        /// <typeparam name="T">Тип данных события.</typeparam>
        /// <param name="sender">Объект, вызвавший событие.</param>
        /// <param name="handler">Обработчик события.</param>
        /// <param name="argument">Данные события.</param>
        public static void Call<T>(object sender, ContainingEventHandler<T> handler, T argument)
        {
            if (null != handler)
            {
                // Each call wraps the argument in a new ContainingEventArgs, so handlers read the
                // value from Data.
                handler.Invoke(sender, new ContainingEventArgs<T>(argument));
            }
        }

        /// <summary>
        /// Начинает асинхронное выполнение метода, описанного парамером делегата.
        /// </summary>
        /// <typeparam name="T">Тип параметра метода, описанного делегатом.</typeparam>
        /// <param name="del">Делегат, описывающий метод.</param>
        /// <param name="param">Параметр метода.</param>
        public static void BeginInvoke<T>(Action<T> del, T param)
        {
            // The null synchronizer makes DoBeginInvoke fall back to the delegate's own target.
            BeginInvoke(null, del, param);
        }

        /// <summary>
        /// Начинает асинхронное выполнение метода, описанного парамером делегата.
        /// </summary>
        /// <param name="del">Делегат, описывающий метод.</param>
        public static void BeginInvoke(Action del)
        {
            // Null arguments match a parameterless delegate.
            DoBeginInvoke(null, del, null);
        }

        /// <summary>
        /// Начинает асинхронное выполнение метода, описанного парамером делегата.
        /// </summary>
        /// <param name="synchronize">Объект, который позволяет планировать выполнение метода 
        /// делегата. Если <paramref name="synchronize"/> включен, то параметр не используется,
        /// потому что провелирование будет осуществляться через объект, указанный в параметре
        /// да. Если же синхронизация выключена, метод делегата будет выполняться вызывающим
        /// (текущим) потоком.</param>
        /// <param name="del">Делегат, описывающий метод.</param>
        public static void BeginInvoke(ISynchronizeInvoke synchronize, Action del)
        {
            DoBeginInvoke(synchronize, del, null);
        }

        /// <summary>
        /// Начинает асинхронное выполнение метода, описанного парамером делегата.
        /// </summary>
        /// <typeparam name="T">Тип параметра метода, описанного делегатом.</typeparam>
        /// <param name="synchronize">Объект, который позволяет планировать выполнение метода 
        /// делегата. Если <paramref name="synchronize"/> включен, то параметр не используется,
        /// потому что провелирование будет осуществлятся через объект, указанный в параметре
        /// да. Если же синхронизация выключена, метод делегата будет выполняться вызывающим
        /// (текущим) потоком.</param>
        /// <param name="del">Делегат, описывающий метод.</param>
        /// <param name="param">Параметр метода.</param>
        public static void BeginInvoke<T>(ISynchronizeInvoke synchronize, Action<T> del, T param)
        {
            // The parameter is boxed into a one-element array; the array's count and order must
            // match the delegate's parameters for either invocation path.
            DoBeginInvoke(synchronize, del, new object[] { param });
        }

        /// <summary>
        /// Начинает асинхронное выполнение метода, описанного парамером делегата.
        /// </summary>
        /// <typeparam name="T1">Тип первого параметра метода, описанного делегатом.</typeparam>
        /// <typeparam name="T2">Тип второго параметра метода, описанного делегатом.</typeparam>
        /// <param name="synchronize">Объект, который позволяет планировать выполнение метода 
        /// делегата. Если <paramref name="synchronize"/> включен, то параметр не используется,
        /// потому что провелирование будет осуществлятся через объект, указанный в параметре
        /// да. Если же синхронизация выключена, метод делегата будет выполняться вызывающим
        /// (текущим) потоком.</param>
        /// <param name="del">Делегат, описывающий метод.</param>
        /// <param name="param1">Первый параметр метода.</param>
        /// <param name="param2">Второй параметр метода.</param>
        public static void BeginInvoke<T1, T2>(ISynchronizeInvoke synchronize, Action<T1, T2> del, T1 param1, T2 param2)
        {
            // param1 and param2 keep this order in the array, matching the delegate's parameter
            // order.
            DoBeginInvoke(synchronize, del, new object[] { param1, param2 });
        }

        /// <summary>
        /// Начинает асинхронное выполнение метода, описанного парамером делегата.
        /// </summary>
        /// <param name="synchronize">Объект, который позволяет планировать выполнение метода 
        /// делегата. Если <paramref name="synchronize"/> включен, то параметр не используется,
        /// потому что провелирование будет осуществлятся через объект, указанный в параметре
        /// да. Если же синхронизация выключена, метод делегата будет выполняться вызывающим
        /// (текущим) потоком.</param>
        /// <param name="del">Делегат, описывающий метод.</param>
        /// <param name="args">Параметры метода.</param>
        public static void DoBeginInvoke(ISynchronizeInvoke synchronize, Delegate del, object[] args)
        {
            // A null delegate does nothing. The direct path uses DynamicInvoke, which runs the
            // method to completion before returning and wraps any exception it throws in
            // TargetInvocationException. Only the scheduled path returns without waiting, and its
            // IAsyncResult is discarded.
            if (null != del)
            {
                // если синхронизация не указана - пытаемся привести тип цели к типу
                // ISynchronizeInvoke. 
                if (null == synchronize)
                {
                    // A static method has a null Target, so with no synchronizer given it always
                    // runs directly. When InvokeRequired is false, for example on the
                    // synchronizer's own thread, the call also runs directly.
                    synchronize = del.Target as ISynchronizeInvoke;
                }

                // если полученный объект не равен null и он включен, то вызываем метод
                // через него. Т.е. параметр synchronize не используется.
                if ((null != synchronize) && (synchronize.InvokeRequired))
                {
                    // вызываем метод через планировщик.
                    synchronize.BeginInvoke(del, args);
                }
                else
                {
                    // вызывем метод не дожидаясь завершения. Таким образом проиходит
                    // имитация асинхронного выполнения метода.
                    del.DynamicInvoke(args);
                }
            }
        }
    }
}
