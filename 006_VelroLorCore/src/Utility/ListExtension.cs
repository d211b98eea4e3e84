/*
 * Extension methods that merge one list, or one item, into a List<T>. The overloads constrained to
 * PersistableEntity also take a parent entity, and the private LinkItemToList and Correlate take
 * the same list and item shapes without one. As written each body is empty, so a call leaves both
 * lists unchanged.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VelroLor.Core.Model;

namespace VelroLor.Core.Utility
{
    public static class ListExtension
    {
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void MergeRange<TType>(this List<TType> itemList, List<TType> mergeList)
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void LinkItemToList<TPersistableEntity>(this List<TPersistableEntity> itemList,
            List<TPersistableEntity> mergeList) where TPersistableEntity : PersistableEntity
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void MergeRange<TPersistableEntity>(this List<TPersistableEntity> itemList,
            PersistableEntity parent, List<TPersistableEntity> mergeList) where TPersistableEntity : PersistableEntity
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void Merge<TType>(this List<TType> itemList, TType item)
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void Correlate<TPersistableEntity>(this List<TPersistableEntity> itemList, TPersistableEntity item)
            where TPersistableEntity : PersistableEntity
        {
        }

        /// <summary>
        /// Overloads differ by argument count, so itemList.Merge(parent, item) binds here while
        /// itemList.Merge(item) binds to the unconstrained version.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void Merge<TPersistableEntity>(this List<TPersistableEntity> itemList,
            PersistableEntity parent, TPersistableEntity item) where TPersistableEntity : PersistableEntity
        {
        }
    }
}
