using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.Data
{
    /// <summary>
    /// Collection object owning a list of data definitions.
    /// </summary>
    public class DataEntryCollection : IEnumerable<DataEntry>, INotifyCollectionChanged
    {
        /// <summary>
        /// At most one entry per Id is kept, because Add replaces entries with a matching Id.
        /// </summary>
        private readonly IList<DataEntry> _dataEntries;
        private readonly IEntityDefinition _ownerEntityDefinitionEntityDefinition;
        private bool _isImmutable;

        /// <summary>
        /// Constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataEntryCollection(IEntityDefinition ownerEntityDefinitionEntityDefinition)
        {
            _ownerEntityDefinitionEntityDefinition = ownerEntityDefinitionEntityDefinition;
            _dataEntries = new List<DataEntry>();
        }

        /// <summary>
        /// Fires when the collection of data entries changes
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets/sets the immutable state for this entity.
        /// </summary>
        public bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _isImmutable;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The flag is pushed down to every contained entry, so the entries are locked
                // along with the collection. Entries added later are not updated.
                _isImmutable = value;
                foreach (var group in _dataEntries)
                {
                    group.IsImmutable = _isImmutable;
                }
            }
        }

        /// <summary>
        /// How many data definitions are in this collection.
        /// </summary>
        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _dataEntries.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<DataEntry> GetEnumerator()
        {
            return _dataEntries.GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds a data definition to the collection, replacing any data definition with the same ID.
        /// </summary>
        /// <param name="dataEntry">The data entry.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(DataEntry dataEntry)
        {
            try
            {
                // Guard.State takes the failing condition: this throws when the collection is
                // immutable.
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");
                // The entry must belong to the definition that owns this collection; an entry with
                // any other owner is rejected.
                Guard.State(!Equals(dataEntry.Owner, _ownerEntityDefinitionEntityDefinition), "Invalid owner.");

                // Remove any data entries of the same ID
                _dataEntries.RemoveWhere(data => (data.Id == dataEntry.Id));

                // Add the data entry to this collection
                _dataEntries.Add(dataEntry);

                // Only an Add is raised, even when an entry with the same Id was replaced;
                // listeners get no Remove for the replaced entry.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, dataEntry));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding data definition [{0}] to entity [{1}]", dataEntry, _ownerEntityDefinitionEntityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removes a data definition from the collection. 
        /// </summary>
        /// <param name="dataEntry">The data entry.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(DataEntry dataEntry)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");
                Guard.NullArgument(dataEntry);

                // Equality is by reference or by the entry's Equals, not by Id. A Remove event is
                // raised even if the entry was not present.
                _dataEntries.Remove(dataEntry);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, new[] { dataEntry }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing data definition [{0}] from entity [{1}]", dataEntry, _ownerEntityDefinitionEntityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removes all data definition from the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAll()
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");

                // The entries are copied before Clear so the event can still report what was
                // removed.
                var removedProperties = _dataEntries.ToList();
                _dataEntries.Clear();

                // All entries are reported together as a single Remove with several items, rather
                // than as a Reset.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, removedProperties));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all data from entity [{0}]", _ownerEntityDefinitionEntityDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
