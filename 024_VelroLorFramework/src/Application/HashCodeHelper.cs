/*
 * Combines the hash codes of several values into one by multiplying the running result by a fixed
 * constant and XOR-ing in each value's hash, so field order changes the result.
 */
using System.Linq;

namespace VelroLor.Framework.Application
{
	public static class HashCodeHelper
	{
		public static int GetHashCode(params object[] hashFields)
		{
			// A null field contributes 0; with no fields the starting seed is returned unchanged.
			return hashFields.Aggregate(-2128831035, (current, hashField) => (current * 16777619) ^ (hashField == null ? 0 : hashField.GetHashCode()));
		}
	}
}
