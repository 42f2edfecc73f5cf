/*
 * Event arguments wrapping one value of any type. The setter is private, so Data is fixed by the
 * constructor; the class is marked serializable.
 */
using System;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Класс аргументов при запуске, как правило, связанных с ошибками.
    /// </summary>
    /// <typeparam name="T">Тип данных для функции.</typeparam>
    [Serializable]
    public class ContainingEventArgs<T> : EventArgs
    {
        /// <summary>   
        /// Конструктор.
        /// </summary>
        /// <param name="data">Данные.</param>
        public ContainingEventArgs(T data)
        {
            Data = data;
        }

        /// <summary>
        /// Данные.
        /// </summary>
        public T Data { get; private set; }

        /// <summary>
        /// Преобразует объект в строку.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
        public override string ToString()
        {
            // Returns the payload's own text; a null reference payload makes this throw
            // NullReferenceException.
            return Data.ToString();
        }
    }
}
