using System;
using System.Collections.Generic;

namespace VelroLor.Framework
{
	/// <summary>
	/// Compares with the given function. Every item has the same hash code, so hashed lookups
	/// fall back to the function.
	/// </summary>
	public class DynamicEqualityComparer<T> : IEqualityComparer<T>
	{
		private readonly Func<T, T, bool> _equals;

		public DynamicEqualityComparer(Func<T, T, bool> equals)
		{
			_equals = equals;
		}

		public bool Equals(T x, T y) => _equals(x, y);

		public int GetHashCode(T obj) => 0;
	}
}
