using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Exception;

namespace VelroLor.Framework
{
	public static class TopologicalSortExtension
	{
		/// <summary>
		/// Reorders the list in place so that every item comes after the items it depends on;
		/// otherwise the order stays as it was. Dependencies outside the list and on the item
		/// itself are ignored. A cycle throws CyclicDependencyException (Item is the item met
		/// again) when throwOnCycle is set, and is otherwise broken where it is met.
		/// </summary>
		public static void TopologicalSort<T>(this List<T> items, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle)
		{
			var members = new HashSet<T>(items);
			var isDone = new Dictionary<T, bool>();
			var sorted = new List<T>(items.Count);

			void Visit(T item)
			{
				if (isDone.TryGetValue(item, out var done))
				{
					if (!done && throwOnCycle) throw new CyclicDependencyException(item, "Cyclic dependency found while sorting.");
					return;
				}
				isDone[item] = false;
				foreach (var dependency in dependencies(item) ?? Enumerable.Empty<T>())
				{
					if (members.Contains(dependency) && !EqualityComparer<T>.Default.Equals(dependency, item)) Visit(dependency);
				}
				isDone[item] = true;
				sorted.Add(item);
			}

			foreach (var item in items) Visit(item);
			items.Clear();
			items.AddRange(sorted);
		}
	}
}
