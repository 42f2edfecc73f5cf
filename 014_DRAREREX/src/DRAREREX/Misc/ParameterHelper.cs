/*
 * Argument checks that either return the argument unchanged, so they can be used inline, or throw.
 * Limit clamps a value into a range instead of throwing.
 */
using System;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Содержит вспомогательные методы для проверки параметров
    /// </summary>
    public static class ParameterHelper
    {
        #region CheckNull<T>

        /// <summary>
        /// Проверить объект на null
        /// </summary>
        /// <typeparam name="T">Тип проверяемого объекта</typeparam>
        /// <param name="entity">Проверяемый объект</param>
        /// <returns>Тот же объект</returns>
        /// <exception cref="ArgumentNullException">Проверяемый объект = null</exception>
        public static T CheckNull<T>(T entity)
        {
            // Uses the full type name as the parameter name in the exception.
            return CheckNull(entity, typeof(T).FullName);
        }

        /// <summary>
        /// Проверить объект на null
        /// </summary>
        /// <typeparam name="T">Тип проверяемого объекта</typeparam>
        /// <param name="entity">Проверяемый объект</param>
        /// <param name="name">Имя параметра</param>
        /// <returns>Тот же объект</returns>
        /// <exception cref="ArgumentNullException">Проверяемый объект = null</exception>
        public static T CheckNull<T>(T entity, string name)
        {
            // For a non-nullable value type this test is never true, so the value always passes.
            if (entity == null)
            {
                throw new ArgumentNullException(name);
            }
            return entity;
        }

        #endregion
        #region CheckString

        /// <summary>
        /// Проверить строку на null или String.Empty
        /// </summary>
        /// <param name="value">Проверяемая строка</param>
        /// <returns>Проверяемая строка</returns>
        /// <exception cref="ArgumentNullException">Проверяемый объект = null или String.Empty</exception>
        public static string CheckString(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                // Empty strings raise ArgumentNullException too, with no parameter name.
                throw new ArgumentNullException();
            }
            return value;
        }

        #endregion
        #region CheckInt

        /// <summary>
        /// Проверить число на вхождение в полуинтервал
        /// </summary>
        /// <param name="value">Проверяемое число</param>
        /// <param name="min">Минимальное число</param>
        /// <param name="max">Максимальное число</param>
        /// <returns>Проверяемое число</returns>
        /// <exception cref="ArgumentOutOfRangeException">min <= value < max</exception>
        public static int CheckInt(int value, int min, int max)
        {
            // Half-open range: CheckInt(5, 0, 5) throws, while CheckInt(4, 0, 5) returns 4.
            if (value < min || value >= max)
            {
                throw new ArgumentOutOfRangeException();
            }
            return value;
        }

        /// <summary>
        /// Проверить число на вхождение в полуинтервал
        /// </summary>
        /// <param name="value">Проверяемое число</param>
        /// <param name="max">Максимальное число</param>
        /// <returns>Проверяемое число</returns>
        /// <exception cref="ArgumentOutOfRangeException">0 <= value < max</exception>
        public static int CheckInt(int value, int max)
        {
            // Fits index checks against a count, such as CheckInt(i, list.Count).
            return ParameterHelper.CheckInt(value, 0, max);
        }

        #endregion
        #region Limit

        /// <summary>
        /// Clamps into the closed range from min to max: Limit(12, 0, 10) gives 10 and Limit(-3, 0,
        /// 10) gives 0.
        /// </summary>
        public static T Limit<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0)
            {
                return value;
            }
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            return max;
        }

        #endregion
    }
}
