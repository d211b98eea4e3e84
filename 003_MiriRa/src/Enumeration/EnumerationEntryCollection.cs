/*
 * Holds the enumeration entries of one entity definition, lets callers add, remove and replace
 * them, and raises CollectionChanged after each change. The collection can also copy in the
 * entries of another definition it extends. Copied entries are tagged with their source, so they
 * can later be removed as one group, apart from the entries added locally. Every change first
 * passes IsImmutable to Guard.State. Failures are logged with the entry's key value and then
 * rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Entity;

namespace MiriRa.Enumeration
{
	public class EnumerationEntryCollection : IEnumerable<EnumerationEntry>, INotifyCollectionChanged
	{
		/// <summary>
		/// The chained constructor runs first and sets Key while MergedFrom is still null, so the
		/// IsMerged guard in the Key setter receives false. Setting MergedFrom before that would
		/// hand it true.
		/// </summary>
		public EnumerationEntryCollection(IEntityDefinition owner, string key, IEntityDefinition extendedEntityDefinition) : this(owner, key)
		{
			MergedFrom = extendedEntityDefinition;
			Merge(extendedEntityDefinition);
		}

		public EnumerationEntryCollection(IEntityDefinition owner, string key)
		{
			Guard.EmptyArgument(key, "key");
			Guard.NullArgument(owner, "owner");

			Key = key;
			ownerDefinition = owner;

			enumerationEntries = new List<EnumerationEntry>();
		}

		public IEnumerator<EnumerationEntry> GetEnumerator()
		{
			return enumerationEntries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Adds an entry and raises an Add event for it. An entry with no owner is given this
		/// collection's owner.
		/// </summary>
		public void Add(EnumerationEntry item)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");
				Guard.NullArgument(item, "item");
				Guard.State((item.Owner != null) && (item.Owner.Id != this.Owner.Id), "The enumeration entry must have the same owner");

				if (item.Owner == null) { item.Owner = this.Owner; }
				enumerationEntries.Add(item);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
			}
			catch (Exception exception)
			{
				// The key lookup is wrapped in ExceptionLogger.Try because item may be null or may
				// lack the Key value. The bare throw then rethrows the original exception with its
				// stack trace intact.
				string key = ExceptionLogger.Try(() => item.DataValues[this.Key]);
				ExceptionLogger.LogException(exception, "adding enumeration [{0}] to entity [{1}]", key, this.Owner);
				throw;
			}
		}

		/// <summary>
		/// Builds a new entry for this collection's owner from dataValues, with the given id, and
		/// routes it through Add so the same checks and event apply.
		/// </summary>
		public void CreateEntry(Identifier enumerationEntryId, Dictionary<string, string> dataValues)
		{
			try
			{
				Guard.NullArgument(dataValues, "dataValues");
				Add(new EnumerationEntry(this.Owner, dataValues){ Id = enumerationEntryId });
			}
			catch (Exception exception)
			{
				string key = ExceptionLogger.Try(() => dataValues[this.Key]);
				ExceptionLogger.LogException(exception, "creating enumeration [{0}] on entity [{1}]", key, this.Owner);
				throw;
			}
		}

		/// <summary>
		/// A null entry returns false without raising an event. A merged entry throws
		/// NotSupportedException; merged entries can only leave through RemoveMergedEntries.
		/// </summary>
		public bool Remove(EnumerationEntry enumerationEntry)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");
				if (enumerationEntry == null) { return false; }
				if (enumerationEntry.IsMerged) { throw new NotSupportedException("Cannot remove a merged enumeration item from an entity."); }

				bool removed = enumerationEntries.Remove(enumerationEntry);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, enumerationEntry));

				return removed;
			}
			catch (Exception exception)
			{
				string key = ExceptionLogger.Try(() => enumerationEntry.DataValues[this.Key]);
				ExceptionLogger.LogException(exception, "removing enumeration [{0}] from entity [{1}]", key, this.Owner);
				throw;
			}
		}

		public void RemoveMergedEntries()
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");

				// ToList takes the snapshot before removal. A deferred Where would be evaluated
				// after RemoveWhere and would find nothing, leaving the event with no items.
				var removedItems = enumerationEntries.Where(entry => entry.IsMerged).ToList();
                enumerationEntries.RemoveWhere(entry => entry.IsMerged);

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing merged enumerations from entity [{0}]", Owner);
				throw;
			}
		}

		/// <summary>
		/// The counterpart of RemoveMergedEntries: it drops locally added entries and keeps the
		/// merged copies.
		/// </summary>
		public void RemoveNonMergedEntries()
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");

				var removedItems = enumerationEntries.Where(entry => !entry.IsMerged).ToList();
				enumerationEntries.RemoveWhere(entry => !entry.IsMerged);

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing non merged enumerations from entity [{0}]", Owner);
				throw;
			}
		}


		/// <summary>
		/// Replaces an existing enumeration entry with an updated one.
		/// </summary>
		/// <param name="existingEntry">Enumeration entry currently in collection.</param>
		/// <param name="updatedEntry">Enumeration entry to replace existing entry.</param>
		public void Replace(EnumerationEntry existingEntry, EnumerationEntry updatedEntry)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");

				// Matching is by the Key data value, not by reference, and merged entries are not
				// excluded. With Key "code" and an existing entry whose code is "A", every entry
				// whose code is "A" is removed, and then updatedEntry is added through Add.
				var removedItems = enumerationEntries.Where(entry => entry.DataValues[Key]==existingEntry.DataValues[Key]).ToList();
				enumerationEntries.RemoveWhere(entry => entry.DataValues[Key] == existingEntry.DataValues[Key]);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));

				Add(updatedEntry);
			}
			catch (Exception exception)
			{
				string key = ExceptionLogger.Try(() => updatedEntry.DataValues[Key]);
				ExceptionLogger.LogException(exception, "updating enumeration [{0}] from entity [{1}]", key, this.Owner);
				throw;
			}
		}

		/// <summary>
		/// The clone shares the same entry objects rather than copies. Its MergedFrom is null and
		/// IsImmutable is false, whatever this collection holds.
		/// </summary>
		public EnumerationEntryCollection Clone()
		{
			try
			{
				EnumerationEntryCollection clone = new EnumerationEntryCollection(Owner, Key);
				foreach (EnumerationEntry entry in enumerationEntries)
				{
					clone.Add(entry);
				}
				return clone;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "cloning enumeration entry collection [{0}]", this);
				throw;
			}
		}

		public override string ToString()
		{
			return string.Format("EntityDefinition: {0}, Key: {1}", this.Owner, this.Key);
		}

		/// <summary>
		/// The null check skips raising the event when there are no subscribers.
		/// </summary>
		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
		{
			if (CollectionChanged != null)
			{
				CollectionChanged(this, eventArgs);
			}
		}

		#region Private Methods

		/// <summary>
		/// Each source entry is copied to this owner and tagged with MergedFrom so it counts as
		/// merged. The copies go straight into the list, bypassing Add and its per-item events. One
		/// Add event follows, and its items are the source definition's entries.
		/// </summary>
		private void Merge(IEntityDefinition extendedEntityDefinition)
		{
			Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");

			if (extendedEntityDefinition.EnumerationEntries != null)
			{
				foreach (EnumerationEntry entry in extendedEntityDefinition.EnumerationEntries)
				{
					EnumerationEntry mergedEntry = entry.CopyTo(Owner);
					mergedEntry.MergedFrom = extendedEntityDefinition;
					enumerationEntries.Add(mergedEntry);
				}

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, extendedEntityDefinition.EnumerationEntries));
			}
		}

		#endregion

		#region Events

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion

		#region Implementation

		private readonly IList<EnumerationEntry> enumerationEntries;
		private readonly IEntityDefinition ownerDefinition;

		#endregion

		#region Auto-Properties

		/// <summary>
		/// Gets or sets the <see cref="bool"/> value indicating whether or not the enumeration entry values are immutable, indicating they shouldn't be changed.
		/// </summary>
		public bool IsImmutable
		{
			get { return immutable; }
			// Pushes the flag to the entries held at this moment. Entries added later are not
			// updated by this setter.
			set
			{
				immutable = value;
				foreach (var entry in enumerationEntries)
				{
					entry.IsImmutable = immutable;
				}
			}
		}

		private bool immutable;

		public string Key
		{
			get { return key; }
			set
			{
				// Guard.State receives the immutable flag and the merged flag before the new key
				// is stored.
				Guard.State(IsImmutable, "Cannot modify an immutable entity enumeration collection.");
				Guard.State(IsMerged, "Cannot change the key on a merged enumeration.");
				key = value;
			}
		}
		private string key;

		public IEntityDefinition Owner { get { return ownerDefinition; } }

		public IEntityDefinition MergedFrom { get; private set; }

		public bool IsMerged { get { return MergedFrom != null; } }

		#endregion
	}
}
