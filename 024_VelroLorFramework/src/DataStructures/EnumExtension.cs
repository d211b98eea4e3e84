/*
 * Parses enum values from names or numbers into a generic enum type T, matching names
 * case-insensitively unless told otherwise.
 */
using System;
using VelroLor.Framework.Application;

namespace VelroLor.Framework.DataStructures
{
	public static class EnumExtension
	{
		public static T Parse<T>(string text, bool ignoreCase = true)
		{
			var enumType = typeof(T);
			Guard.Condition(!enumType.IsEnum, enumType.FullName, $"Type argument '{enumType.FullName}' is not an enum.");
			return (T)Enum.Parse(enumType, text, ignoreCase);
		}

		public static T Parse<T>(int value)
		{
			// The number becomes its text, which Enum.Parse reads as a numeric value:
			// Parse<DayOfWeek>(1) gives Monday.
			return Parse<T>(value.ToString());
		}
	}
}
