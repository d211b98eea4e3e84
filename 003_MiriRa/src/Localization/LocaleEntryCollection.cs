/*
 * Keeps the locale entries of one library and locale code in a list and raises CollectionChanged
 * when entries are added or cleared. Add builds each entry from the collection's own LocaleCode
 * and OwnerLibrary, so callers give only key and value. The IsImmutable setter pushes its value to
 * every entry already in the list. Each try block logs the exception with ExceptionLogger and
 * rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Project;

namespace MiriRa.Localization
{
	public class LocaleEntryCollection : IEnumerable<LocaleEntry>, INotifyCollectionChanged
	{
		#region Fields

		[NotNull] readonly IList<LocaleEntry> localeEntries;
		bool isImmutable;
		[NotNull] string localeCode;
		[NotNull] ILibraryDefinition ownerLibrary;

		#endregion

		#region INotifyCollectionChanged overrides

		[PublicAPI]
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion

		#region Properties

		[PublicAPI]
		[NotNull]
		public ILibraryDefinition OwnerLibrary
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => ownerLibrary;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set => ownerLibrary = value;
		}

		[PublicAPI]
		[NotNull]
		public string LocaleCode
		{
			get => localeCode;
			set {
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry collection.");
				// Only the field changes. Entries already in the list keep the locale code they
				// were built with, while later Add calls use the new one.
				localeCode = value;
			}
		}

		[PublicAPI]
		public bool IsImmutable
		{
			get => isImmutable;
			set {
				// Stored first, then copied to each current entry. An entry raises PropertyChanged
				// only if its own flag actually changes.
				isImmutable = value;
				foreach (LocaleEntry entry in localeEntries)
					entry.IsImmutable = isImmutable;
			}
		}

		#endregion

		#region Constructors

		[PublicAPI]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocaleEntryCollection([NotNull] ILibraryDefinition ownerLibrary, [NotNull] string localeCode)
		{
			localeEntries = new List<LocaleEntry>();
			// OwnerLibrary has a private setter, so the owner is fixed after construction.
			// LocaleCode goes through its public setter while isImmutable is still false.
			OwnerLibrary = ownerLibrary;
			LocaleCode = localeCode;
		}

		#endregion

		#region Methods

		[PublicAPI]
		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator<LocaleEntry> GetEnumerator() => localeEntries.GetEnumerator();

		[MethodImpl(MethodImplOptions.NoInlining)]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		[PublicAPI]
		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<LocaleEntry> RetrieveOrderedEntries()
		{
			try {
				// Sorts a copy, so the stored insertion order is kept and the caller gets a
				// detached list. Ordinal order puts "Zeta" before "alpha", since uppercase letters
				// have lower code points. List.Sort is unstable, so entries with equal keys may
				// come out in any order.
				var entries = localeEntries.ToList();

				entries.Sort(
					(firstEntry,
						secondEntry) => string.Compare(firstEntry.TranslationKey, secondEntry.TranslationKey, StringComparison.Ordinal));

				return entries;
			}
			catch (Exception ex) {
				ExceptionLogger.LogException(ex, "retrieving ordered locale entries for [{0}]", this);
				// throw; rethrows the same exception with its stack trace after logging.
				throw;
			}
		}

		[PublicAPI]
		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocaleEntry Add([NotNull] string translationKey, [NotNull] string value, bool isAutoTranslated = false)
		{
			try {
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry collection.");

				var entry = new LocaleEntry(translationKey, LocaleCode, value, OwnerLibrary, isAutoTranslated);
				// The event is raised only after the entry is in the list, so a handler that
				// enumerates the collection sees it.
				localeEntries.Add(entry);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry));

				return entry;
			}
			catch (Exception ex) {
				ExceptionLogger.LogException(ex, "adding an entry for key [{0}] to [{1}]", translationKey, this);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveAllEntries()
		{
			try {
				Guard.State(IsImmutable, "Cannot modify an immutable locale entry collection.");
				// Snapshot taken before Clear so the Remove event can still carry the removed
				// entries. On an empty collection it carries an empty list.
				var recordedEntries = localeEntries.ToList();
				localeEntries.Clear();
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
					recordedEntries));
			}
			catch (Exception ex) {
				ExceptionLogger.LogException(ex, "removing all properties from entity [{0}]",
					OwnerLibrary);
				throw;
			}
		}

		[PublicAPI]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString() => string.Format(
			"LocalCode: {0}, Owner: {1}", LocaleCode, OwnerLibrary);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
			=> CollectionChanged?.Invoke(this, eventArgs);

		#endregion
	}
}
