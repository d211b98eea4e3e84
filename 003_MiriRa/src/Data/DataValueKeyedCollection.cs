namespace MiriRa.Data
{
    using System;
    using System.Collections.Specialized;

    using Renravel.Common;
    using Renravel.Common.Identifiers;

    /// <summary>
    /// An observable collection where each <see cref="DataValue"/> is defined by its identifier.
    /// </summary>
    public class DataValueKeyedCollection : System.Collections.ObjectModel.KeyedCollection<Identifier, DataValue>, INotifyCollectionChanged
    {
        /// <summary>
        /// The backing field for <see cref="IsImmutable"/>.
        /// </summary>
        private bool isImmutable;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValueKeyedCollection"/> class.
        /// </summary>
        public DataValueKeyedCollection()
        {
            // Just for documenting
        }

        /// <summary>
        /// Fires when the collection membership changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets or sets a flag indicating whether the collection is immutable.
        /// </summary>
        public bool IsImmutable
        {
            get
            {
                return this.isImmutable;
            }

            set
            {
                // The flag is stored before it is pushed to the items, so an item reading the
                // collection's state during the loop sees the new value.
                this.isImmutable = value;
                // Only items present now are updated; items added later keep whatever flag they
                // carry.
                foreach (var item in this.Items)
                {
                    item.IsImmutable = this.isImmutable;
                }
            }
        }

        /// <summary>
        /// Gets a the <see cref="DataValue"/> instance for a particular indexed property.
        /// </summary>
        /// <param name="propertyIdString">
        /// A string version of the property <see cref="Identifier"/>.
        /// </param>
        public DataValue this[string propertyIdString]
        {
            get
            {
                // A string that does not parse yields null instead of an exception, but a parsed
                // key that is absent still throws from the base keyed lookup.
                var identifier = Identifier.Parse(propertyIdString);
                return identifier != null ? this[identifier] : null;
            }
        }

        /// <summary>
        /// Renames the identifier key of the given value (does an Add and Remove in one call).
        /// </summary>
        /// <param name="dataValue">
        /// The <see cref="DataValue"/> to change.
        /// </param>
        /// <param name="newPropertyId">
        /// The new name of the key.
        /// </param>
        /// <remarks>This is weird but the rule for how this class works is that the Key does
        /// not get mutated unless we call this.  Don't know if this is right or can be changed.
        /// </remarks>
        public void ChangeKey(DataValue dataValue, Identifier newPropertyId)
        {
            try
            {
                // The lookup dictionary is rekeyed before the item's own key changes;
                // KeyedCollection needs the old key still on the item to find it.
                this.ChangeItemKey(dataValue, newPropertyId);
                // This runs only after the rekey succeeds, so a duplicate-key failure leaves the
                // item and dictionary unchanged.
                dataValue.PropertyId = newPropertyId;
            }
            catch (Exception ex)
            {
                // The item still holds its old key here, since the assignment above is skipped
                // when the rekey throws.
                ExceptionLogger.LogException(ex, "changing the key for data value [{0}] to [{1}]", dataValue.PropertyId, newPropertyId);
                throw;
            }
        }

        /// <summary>
        /// Gets the <see cref="Identifier"/> for the given item.
        /// </summary>
        /// <param name="item">
        /// The <see cref="DataValue"/> item.
        /// </param>
        protected override Identifier GetKeyForItem(DataValue item)
        {
            // The key is read from the item, so changing PropertyId directly leaves the dictionary
            // stale; use ChangeKey instead.
            return item.PropertyId;
        }

        /// <summary>
        /// Sets the given item at the given index.
        /// </summary>
        /// <param name="index">
        /// The collection index.
        /// </param>
        /// <param name="item">
        /// The item to set.
        /// </param>
        protected override void SetItem(int index, DataValue item)
        {
            var oldItem = this[index];
            // The event fires only after the base call, so handlers see the collection already
            // changed and nothing fires if the base call throws.
            base.SetItem(index, item);
            // This raises Replace with both the new item and the replaced one.
            this.OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        /// <summary>
        /// Inserts a new item at the given index.
        /// </summary>
        /// <param name="index">
        /// The insertion index.
        /// </param>
        /// <param name="item">
        /// The item to insert.
        /// </param>
        protected override void InsertItem(int index, DataValue item)
        {
            base.InsertItem(index, item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // A single Reset replaces per-item Remove events, so listeners must rebuild their
            // view.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Removes the item at the given location.
        /// </summary>
        /// <param name="index">
        /// The removal index.
        /// </param>
        protected override void RemoveItem(int index)
        {
            // The item is captured before removal because it can no longer be read by index
            // afterwards.
            var item = this[index];
            base.RemoveItem(index);
            // Remove is raised without an index, so listeners must locate the item themselves.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
        }

        /// <summary>
        /// Fires the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">
        /// The event arguments.
        /// </param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // This checks for handlers directly rather than through a local copy.
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, eventArgs);
            }
        }
    }
}
