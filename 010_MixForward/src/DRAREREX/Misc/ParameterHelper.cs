/*
 * Argument guards that either return the value unchanged or throw, plus a clamp that never throws.
 */
using System;

namespace DRAREREX.Misc
{
	public static class ParameterHelper
	{
		public static T CheckNull<T>(T entity)
		{
			// With no name given, the exception names the parameter's full type name.
			return CheckNull(entity, typeof(T).FullName);
		}
		public static T CheckNull<T>(T entity, string name)
		{
			if (entity == null)
				throw new ArgumentNullException(name);
			return entity;
		}

		public static string CheckString(string value)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentNullException();
			return value;
		}

		public static int CheckInt(int value, int min, int max)
		{
			// max is exclusive: CheckInt(4, 0, 5) returns 4, while CheckInt(5, 0, 5) throws.
			if (value < min || value >= max)
				throw new ArgumentOutOfRangeException();
			return value;
		}

		public static int CheckInt(int value, int max)
		{
			return CheckInt(value, 0, max);
		}

		/// <summary>
		/// Inclusive clamp: Limit(12, 0, 10) gives 10, Limit(-3, 0, 10) gives 0, and Limit(7, 0,
		/// 10) gives 7.
		/// </summary>
		public static T Limit<T>(T value, T min, T max)
			where T: IComparable<T>
		{
			if (value.CompareTo(min) < 0)
				return min;
			if (value.CompareTo(max) > 0)
				return max;
			return value;
		}
	}
}
