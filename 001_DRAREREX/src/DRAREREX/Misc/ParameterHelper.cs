/*
 * Guard helpers that return their argument unchanged when it passes, so a check can be written
 * inline in an expression or assignment. The null checks throw ArgumentNullException and the
 * integer range checks throw ArgumentOutOfRangeException, while Limit clamps a value into a range
 * instead of throwing.
 */
using System;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Хелпер для проверки форматов входных аргументов.
    /// </summary>
    public static class ParameterHelper
    {
        /// <summary>
        /// Проверка входного параметра на null.
        /// </summary>
        /// <typeparam name="T">Тип параметра.</typeparam>
        /// <param name="entity">Входной параметр.</param>
        /// <returns>Возвращает входной параметр.</returns>
        public static T CheckNull<T>(T entity)
        {
            // The type's full name takes the place of the parameter name in the exception.
            return CheckNull(entity, typeof(T).FullName);
        }

        /// <summary>
        /// Проверка входного параметра на null.
        /// </summary>
        /// <typeparam name="T">Тип параметра.</typeparam>
        /// <param name="entity">Входной параметр.</param>
        /// <param name="name">Имя входного параметра.</param>
        /// <returns>Возвращает входной параметр.</returns>
        public static T CheckNull<T>(T entity, string name)
        {
            // For a non-nullable value type T this comparison is always false, so nothing is
            // thrown; a Nullable<T> without a value does throw.
            if (null == entity)
            {
                throw new ArgumentNullException(name);
            }

            return entity;
        }

        /// <summary>
        /// Проверка входного параметра типа string на null или на пустую строку.
        /// </summary>
        /// <param name="value">Входной параметр.</param>
        /// <returns>Возвращает входной параметр.</returns>
        public static string CheckString(string value)
        {
            // An empty string also throws ArgumentNullException, and no parameter name is given.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException();
            }

            return value;
        }

        /// <summary>
        /// Проверка входного параметра типа int на принадлежность указанному диапазону.
        /// </summary>
        /// <param name="value">Входной параметр.</param>
        /// <param name="min">Нижний предел диапазона.</param>
        /// <param name="max">Верхний предел диапазона.</param>
        /// <returns>Возвращает входной параметр.</returns>
        public static int CheckInt(int value, int min, int max)
        {
            // The range is half-open, with min included and max excluded: with min 0 and max 5,
            // the value 0 passes and 5 throws.
            if (value < min || value >= max)
            {
                throw new ArgumentOutOfRangeException();
            }

            return value;

        }

        /// <summary>
        /// Проверка входного параметра типа int на принадлежность [0, max).
        /// </summary>
        /// <param name="value">Входной параметр.</param>
        /// <param name="max">Верхний предел диапазона.</param>
        /// <returns>Возвращает входной параметр.</returns>
        public static int CheckInt(int value, int max)
        {
            // The single-limit form accepts 0 through max - 1, for example 0 to 9 when max is 10.
            return CheckInt(value, 0, max);
        }

        /// <summary>
        /// Помещает значение в границы указанного интервала.
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="value">Значение</param>
        /// <param name="min">Нижняя граница.</param>
        /// <param name="max">Верхняя граница.</param>
        /// <returns>Значение, которое вписывается в границы.</returns>
        public static T Limit<T>(T value, T min, T max) where T : IComparable<T>
        {
            // Min is tested first, so if min is greater than max, a value below min still returns
            // min. Example: Limit(12, 0, 10) fails the first test and returns 10 from the second.
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }

            return value;
        }
    }
}
