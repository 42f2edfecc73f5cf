/*
 * Extension methods on arrays, most of which tolerate a null array: ConvertAll and Remove return
 * null, Find returns default, ForEach does nothing, and Add treats null as empty. Methods that
 * change content return a result array rather than editing the caller's array in place. Remove and
 * Find check their predicate through ParameterHelper, and RemoveAt checks its array the same way.
 */
using System;
using System.Linq;

namespace DRAREREX.Misc.Array
{
    /// <summary>
    /// Класс расширений для типа T[].
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// Преобразовывает каждый элемент массива.
        /// </summary>
        /// <typeparam name="T">Тип элементов исходного массива.</typeparam>
        /// <typeparam name="TOutput">Тип элементов выходного массива.</typeparam>
        /// <param name="array">Исходный массив.</param>
        /// <param name="converter">Конвертор.</param>
        /// <returns>Выходной массив.</returns>
        public static TOutput[] ConvertAll<T, TOutput>(this T[] array, Converter<T, TOutput> converter)
        {
            if (array != null)
            {
                // Array.ConvertAll builds a new array of the same length, applying the converter
                // to each element in order.
                return System.Array.ConvertAll<T, TOutput>(array, converter);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Выполняет действие на каждом элементе массива.
        /// </summary>
        /// <typeparam name="T">Типэлементов массива.</typeparam>
        /// <param name="array">Массив.</param>
        /// <param name="action">Действие.</param>
        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            if (array != null)
            {
                System.Array.ForEach<T>(array, action);
            }
        }

        /// <summary>
        /// Добавляет диапозон элементов в конец массива.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array1">Исходный массив.</param>
        /// <param name="array2">Добавляемый массив.</param>
        /// <returns>Результирующий массив.</returns>
        public static T[] Add<T>(this T[] array1, T[] array2)
        {
            if (array1 == null)
            {
                array1 = new T[0];
            }
            if (array2 == null)
            {
                array2 = new T[0];
            }

            T[] result = array1;
            // Array.Resize allocates a larger array and copies array1 into it, leaving array1
            // itself untouched; when array2 is empty the length is unchanged and result is array1
            // itself. Example: [1, 2] plus [3] is resized to [1, 2, 0], and the copy fills index
            // 2, giving [1, 2, 3].
            System.Array.Resize<T>(ref result, array1.Length + array2.Length);
            System.Array.Copy(array2, 0, result, array1.Length, array2.Length);

            return result;
        }

        /// <summary>
        /// Добавляет данные в конец массива.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array">Исходный массив.</param>
        /// <param name="item">Добавляемый элемент.</param>
        /// <returns>Результирующий массив.</returns>
        public static T[] Add<T>(this T[] array, T item)
        {
            // The item is wrapped in a one-element array and appended through the overload above,
            // so each call allocates a new array.
            return array.Add(new T[] { item });
        }

        /// <summary>
        /// Удаление элемента из массива.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array">Массив.</param>
        /// <param name="predicate">Предикат.</param>
        /// <returns>Результирующий массив.</returns>
        public static T[] Remove<T>(this T[] array, Func<T, bool> predicate)
        {
            // The predicate is checked even when the array is null, and the exception is named
            // after the delegate type.
            ParameterHelper.CheckNull(predicate);

            // Every element that matches the predicate is removed, not only the first, and the
            // remaining elements keep their order.
            return array != null ? 
                array.Where<T>(t => !predicate(t)).ToArray<T>()
                : null;
        }

        /// <summary>
        /// Удаление элемента из массива.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array">Массив.</param>
        /// <param name="element">Элемент.</param>
        /// <returns>Результирующий массив.</returns>
        public static T[] Remove<T>(this T[] array, T element)
        {
            // object.Equals is used, so a null element removes null entries and value types
            // compare through their own Equals.
            return array.Remove<T>(t => object.Equals(t, element));
        }

        /// <summary>
        /// Удаление элемента из массива по индексу.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array">Массив.</param>
        /// <param name="index">Индекс.</param>
        /// <returns>Результирующий массив.</returns>
        public static T[] RemoveAt<T>(this T[] array, int index)
        {
            ParameterHelper.CheckNull(array);

            // An index outside the array removes nothing and returns a copy with the same
            // contents. Example: removing index 1 from [a, b, c] gives [a, c].
            return array.Where<T>((t, i) => i != index).ToArray<T>();
        }

        /// <summary>
        /// Производит поиск элемента по массиву.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array">Массив.</param>
        /// <param name="predicate">Предикат поиска.</param>
        /// <returns>Найденный элемент или default(T), если ничего не найдено.</returns>
        public static T Find<T>(this T[] array, Func<T, bool> predicate)
        {
            ParameterHelper.CheckNull(predicate);

            // A found element equal to default(T) cannot be told apart from no match.
            return array != null ? array.FirstOrDefault<T>(predicate) : default(T);
        }
    }
}
