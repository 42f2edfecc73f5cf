/*
 * Guard methods that return the checked value, or throw on a null, empty or out-of-range argument.
 */
using System;

namespace DRAREREX.Misc
{
	public static class ParameterHelper
	{
		/// <summary>
		/// The parameter name in the exception defaults to the type's full name.
		/// </summary>
		public static T CheckNull<T>(T entity)
		{ return CheckNull(entity, typeof(T).FullName); }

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

		/// <summary>
		/// max is exclusive: CheckInt(4, 0, 5) returns 4, while CheckInt(5, 0, 5) throws.
		/// </summary>
		public static int CheckInt(int value, int min, int max)
		{
			if (value < min || value >= max)
				throw new ArgumentOutOfRangeException();
			return value;
		}
		public static int CheckInt(int value, int max) { return CheckInt(value, 0, max); }

		/// <summary>
		/// Clamps within inclusive bounds, so Limit(12, 0, 10) gives 10 and Limit(-3, 0, 10) gives
		/// 0.
		/// </summary>
		public static T Limit<T>(T value, T min, T max) where T : IComparable<T>
		{
			if (value.CompareTo(min) < 0)
				return min;
			if (value.CompareTo(max) > 0)
				return max;
			return value;
		}
	}
}
