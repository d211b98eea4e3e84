namespace System {
    using Renravel.Common.Attribute;
    using Renravel.Common.Extension;
    using Renravel.Common.Utility;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using ContractAnnotationAttribute = Renravel.Common.Attribute.ContractAnnotationAttribute;

    public static class EnumerableExtensions {
        /// <summary>
        /// Checks if an enumerable is null or empty
        /// </summary>
        /// <param name="source"><see cref="IEnumerable{TSource}" /> the specified source</param>
        /// <returns>
        /// <c>true</c> source is null or empty; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ContractAnnotation("null => true")]
        public static bool IsNullOrEmpty<TSource>([NoEnumeration]this IEnumerable<TSource> source) {
            // ICollection exposes Count without enumerating. Any() is the fallback for other
            // sequences and reads at most one element, but it still starts enumeration, so a lazy
            // source with side effects will run up to its first item.
            return source == null || (source is ICollection collection ? collection.Count == 0 : !source.Any());
        }

        /// <summary>
        /// Remove all items from the collection where the predicate is met
        /// </summary>
        /// <param name="source"><see cref="Stack{TSource}" /> the specified source</param>
        /// <param name="matchPredicate">Item match predicate</param>
        /// <typeparam name="TSource">Collection source type</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveWhere<TSource>(this Stack<TSource> source, Predicate<TSource> matchPredicate) {
            // Stack enumeration yields top first, so the kept items come out top-to-bottom. ToList
            // materializes them before Clear, because clearing while the lazy Where is still
            // reading the stack would invalidate the enumeration.
            var bkList = source.Where(item => !matchPredicate(item)).ToList();
            source.Clear();
            // Reversing puts the bottom item first so that pushing in list order rebuilds the
            // original stack order. With a stack of 1,2,3 pushed in that order and 2 removed, the
            // enumeration gives [3,1], reversed it is [1,3], and after the pushes 3 is back on
            // top.
            bkList.Reverse();
            foreach (var bkStack in bkList) {
                source.Push(bkStack);
            }
        }

        /// <summary>
        /// Returns a list from the source
        /// </summary>
        /// <param name="source"><see cref="IDictionary{TKey,TValue}" /> the specified source</param>
        /// <typeparam name="TKey">Dictionary key type</typeparam>
        /// <typeparam name="TValue">Dictionary value type</typeparam>
        /// <returns>
        ///     <see cref="IList{TValue}" />
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IList<TValue> ToValueList<TKey, TValue>(this IDictionary<TKey, TValue> source) {
            // A null dictionary gives a new empty list. Otherwise the values are copied into a new
            // list, so later changes to the dictionary do not show up in it.
            return source?.Values.ToList() ?? (IList<TValue>)new List<TValue>();
        }

        /// <summary>
        /// Returns an empty enumerable sequence if the current enumerable is null.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of <paramref name="source"/>.</typeparam>
        /// <param name="source">The current enumerable to apply the transformation to. May be null.</param>
        /// <returns>
        /// Returns an empty sequence if <paramref name="source"/> is null; otherwise,
        /// returns <paramref name="source"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        [ContractAnnotation("=> notnull")]
        public static IEnumerable<TSource> AsNullSafe<TSource>(this IEnumerable<TSource> source) {
            return source ?? Enumerable.Empty<TSource>();
        }

        /// <summary>
        /// Sort and return the enumerable source
        /// </summary>
        /// <param name="source"><see cref="IEnumerable{TSource}"/> the specified source</param>
        /// <returns><see cref="IEnumerable{TSource}"/> sorted</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<TSource> ToSortedList<TSource>(this IEnumerable<TSource> source) {
            if (source == null) {
                // A null source gives null rather than an empty list, unlike ToValueList.
                return null;
            }

            // A List source is sorted in place and returned as the same instance, so the caller's
            // list changes. Any other sequence gets a new list, and OrderBy keeps equal items in
            // their input order, which List.Sort does not promise.
            var listSource = source as List<TSource>;
            if (listSource != null) {
                listSource.Sort();
                return listSource;
            }
            return source.OrderBy(item => item).ToList();
        }

        /// <summary>
        /// Returns distinct elements from a sequence by using the default equality
        /// comparer to compare values.
        /// </summary>
        /// <remarks>
        /// This method is implemented by using deferred execution. The
        /// immediate return value is an object that stores all the information
        /// that is required to perform the action. The query represented by this
        /// method is not executed until the object is enumerated either by calling
        /// its <c>GetEnumerator</c> method directly or by using <c>for...in</c>
        /// (<c>for</c> in Visual C# or <c>For Each</c> in Visual Basic).
        /// </remarks>
        /// <typeparam name="TSource">The type of the elements of
        /// <paramref name="source"/>.</typeparam>
        /// <typeparam name="TKey">The type of key to distinguish elements by.</typeparam>
        /// <param name="source">The sequence to remove duplicate elements from.</param>
        /// <param name="keySelector">A function to extract the key for each element.</param>
        /// <returns>
        /// A sequence that contains distinct elements from the source sequence.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> is
        /// null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector) {
            return source.DistinctBy(keySelector, EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Returns distinct elements from a sequence by using the supplied equality
        /// comparer to compare keys.
        /// </summary>
        /// <remarks>
        /// This method is implemented by using deferred execution. The
        /// immediate return value is an object that stores all the information
        /// that is required to perform the action. The query represented by this
        /// method is not executed until the object is enumerated either by calling
        /// its <c>GetEnumerator</c> method directly or by using <c>for...in</c>
        /// (<c>for</c> in Visual C# or <c>For Each</c> in Visual Basic).
        /// </remarks>
        /// <typeparam name="TSource">The type of the elements of
        /// <paramref name="source"/>.</typeparam>
        /// <typeparam name="TKey">The type of key to distinguish elements by.</typeparam>
        /// <param name="source">The sequence to remove duplicate elements from.</param>
        /// <param name="keySelector">A function to extract the key for each element.</param>
        /// <param name="comparer">An <see cref="IEqualityComparer{TKey}"/> to compare
        /// keys.</param>
        /// <returns>
        /// A sequence that contains distinct elements from the source sequence.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="keySelector"/> is null.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer) {
            // Because this is an iterator, these checks run only when enumeration starts, not when
            // DistinctBy is called.
            Guard.NullArgument(source, nameof(source));
            Guard.NullArgument(keySelector, nameof(keySelector));
            Guard.NullArgument(comparer, nameof(comparer));

            // The first element seen for each key is kept and later elements with an equal key are
            // skipped, so the output keeps source order. For keys A, B, A, C the output is the
            // 1st, 2nd and 4th elements.
            var knownKeys = new HashSet<TKey>(comparer);
            foreach (var element in source) {
                if (knownKeys.Add(keySelector.Invoke(element))) {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Enumerable filter extension.
        /// </summary>
        /// <typeparam name="TSource">Enumeration type.</typeparam>
        /// <param name="source">Enumerable to apply filter to.</param>
        /// <returns>
        ///     <see cref="FilterEnumerationAction{TSource}" />
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FilterEnumerationAction<TSource> Filter<TSource>(this IEnumerable<TSource> source) {
            return new FilterEnumerationAction<TSource>(source);
        }

        /// <summary>
        /// Convert an enumerable to a readonly collection.
        /// </summary>
        /// <param name="source">Source to convert.</param>
        /// <typeparam name="TSource">The type of the elements of.</typeparam>
        /// <returns><see cref="ReadOnlyCollection{TSource}" /></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReadOnlyCollection<TSource> ToReadOnlyCollection<TSource>(this IEnumerable<TSource> source) {
            // The items are copied with ToList first, so the read-only wrapper is a snapshot that
            // later changes to the source do not affect.
            return new ReadOnlyCollection<TSource>(source.ToList());
        }

        /// <summary>
        /// Filters a sequence of values based on a predicate.
        /// </summary>
        /// <param name="source">An <see cref="IEnumerable{T}" /> to filter.</param>
        /// <param name="type">A function to test each element for a condition.</param>
        /// <typeparam name="TSource">The type of the elements of source</typeparam>
        /// <returns>An <see cref="IEnumerable{T}" /> that contains the type</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TSource> NotOfType<TSource>(this IEnumerable<TSource> source, Type type) {
            // Enumeration is deferred, so a null source fails only when the result is first
            // enumerated.
            foreach (var item in source) {
                if (item.IsNotInstanceOf(type)) {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Adds range to IList.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="values">The values to add.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddRange<TSource>(this ICollection<TSource> collection, IEnumerable<TSource> values) {
            // List.AddRange is used when available so the list can grow its storage once for the
            // whole batch. Other collections get one Add per item.
            if (collection is List<TSource> listBase) {
                listBase.AddRange(values);
            } else {
                foreach (var item in values) {
                    collection.Add(item);
                }
            }
        }

        /// <summary>
        /// Return true if the source is not null or empty.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="source">Source to check.</param>
        /// <returns>
        ///     <c>true</c> source is not null; <c>false</c> otherwise.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ContractAnnotation("null => false")]
        public static bool IsNotEmpty<TSource>(this IEnumerable<TSource> source) {
            return !source.IsNullOrEmpty();
        }

        /// <summary>
        /// Select the duplicate items in a sequence
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <typeparam name="TKey">The type of key to distinguish elements by.</typeparam>
        /// <param name="source">An <see cref="IEnumerable{T}" /> to select duplicates from.</param>
        /// <param name="keySelector">A function to extract the key for each element.</param>
        /// <returns>An <see cref="HashSet{T}" /> that contains the duplicates</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HashSet<TSource> DuplicatesBy<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector) {
            // Both sets use default equality. Keys decide what counts as a duplicate, while the
            // result set removes equal elements among the duplicates found.
            var keys       = new HashSet<TKey>();
            var duplicates = new HashSet<TSource>();

            foreach (var element in source) {
                // The first element with a given key is never reported, only the later ones. For
                // keys A, A, A the result holds the 2nd and 3rd elements, and the set collapses
                // them if they are equal as elements.
                if (!keys.Add(keySelector(element))) {
                    duplicates.Add(element);
                }
            }

            return duplicates;
        }

        /// <summary>
        /// Takes items until the predicate is true and takes the item that the predicate returned true for
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TSource> TakeUntilInclusive<TSource>(this IEnumerable<TSource> source,
            Func<TSource, bool> predicate) {
            // The matching item is yielded before the predicate is tested, so it is included in
            // the output. If nothing matches, the whole source is returned.
            foreach (var o in source) {
                yield return o;

                if (predicate(o)) {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Extension to execute a parallel for each on the enumerable.
        /// </summary>
        /// <param name="source">Source to enumerate.</param>
        /// <param name="action">Action to perform for each instance in source.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEachParallel<TSource>(this IEnumerable<TSource> source, Action<TSource> action) {
            // ForAll runs the action on several threads in no set order, so the action must
            // tolerate concurrent calls. Exceptions from the actions come back wrapped in an
            // AggregateException.
            source.AsParallel()
                .ForAll(action);
        }

        /// <summary>
        /// Converts a sequence of one type to another type.
        /// </summary>
        /// <param name="source">Enumerable to convert.</param>
        /// <param name="converter">Converter function to perform conversion.</param>
        /// <typeparam name="TSource">Source type.</typeparam>
        /// <typeparam name="TDest">Dest type.</typeparam>
        /// <returns><see cref="IEnumerable{TDest}" /></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TDest> Convert<TSource, TDest>(this IEnumerable<TSource> source,
            Func<TSource, TDest> converter) {
            return source.Select(converter);
        }

        /// <summary>
        /// Provide an observable representation of the source
        /// </summary>
        /// <param name="source">IEnumerable{TSource} the specified</param>
        /// <typeparam name="TSource">TSource</typeparam>
        /// <returns>A <see cref="ObservableCollection{TSource}"/></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObservableCollection<TSource> ToObservable<TSource>(this IEnumerable<TSource> source) {
            // The ObservableCollection constructor copies the items, so only changes made to the
            // returned collection raise notifications.
            return new ObservableCollection<TSource>(source);
        }

        /// <summary>
        /// Clones the specified stack.
        /// </summary>
        /// <typeparam name="TStack">The type of the elements of the input.</typeparam>
        /// <param name="stack">The stack.</param>
        /// <returns>
        /// A <see cref="Stack{TStack}" />
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stack<TStack> Clone<TStack>(this Stack<TStack> stack) {
            // Stack enumeration runs top to bottom, and the Stack constructor pushes items in the
            // order it reads them. Reversing first makes the copy's top match the original's top;
            // without the reversal the clone would be upside down.
            return new Stack<TStack>(stack.Reverse());
        }

        /// <summary>
        /// Remove all items from the collection where the predicate is met
        /// </summary>
        /// <param name="source">Collection to remove item from.</param>
        /// <param name="predicate">Item match predicate</param>
        /// <typeparam name="TType">The source type.</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveWhere<TType>(this ICollection<TType> source, Func<TType, bool> predicate) {
            // The matches are copied with ToList before any Remove call, because removing while
            // Where is still enumerating the collection would invalidate that enumeration.
            foreach (var item in source.Where(predicate).ToList()) {
                // Remove is repeated until it returns false, so every equal copy of an item is
                // removed even when the predicate matched it only once. An item that appears twice
                // is also listed twice, and the second pass simply finds nothing left to remove.
                while (source.Remove(item)) { }
            }
        }

        /// <summary>
        /// <see cref="Array.FindIndex" /> extension method for <see cref="IEnumerable{TSource}" />.
        /// </summary>
        /// <param name="items">Items to search.</param>
        /// <param name="predicate">The item predicate.</param>
        /// <typeparam name="TSource">The type of the elements of collection.</typeparam>
        /// <returns>
        /// The zero-based index of the first occurrence of an element that matches the conditions defined by
        /// predicate, if found; otherwise, –1
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int FindIndex<TSource>(this IEnumerable<TSource> items, Func<TSource, bool> predicate) {
            Guard.NullArgument(items);
            Guard.NullArgument(predicate);

            // The index counts items in enumeration order. For a set or other unordered source,
            // its meaning depends on that source's enumeration order.
            var ndx = 0;

            foreach (var item in items) {
                if (predicate.Invoke(item)) {
                    // Returns on the first match, so enumeration stops early and any items after
                    // it are never read.
                    return ndx;
                }

                ndx++;
            }

            // -1 is returned when nothing matches, including for an empty sequence.
            return -1;
        }

        /// <summary>
        /// <see cref="Array.IndexOf" /> extension method for <see cref="IEnumerable{TSource}" />.
        /// </summary>
        /// <param name="items">Items to search.</param>
        /// <param name="item">The item to search for.</param>
        /// <typeparam name="TSource">The type of the elements of collection.</typeparam>
        /// <returns>
        /// The zero-based index of the first occurrence of an element that matches the conditions defined by
        /// predicate, if found; otherwise, –1
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int IndexOf<TSource>(this IEnumerable<TSource> items, TSource item) =>
            items.FindIndex(source => EqualityComparer<TSource>.Default.Equals(item, source));
    }
}
