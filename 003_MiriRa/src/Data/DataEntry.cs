using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.Entity;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;

namespace MiriRa.Data
{
    /// <summary>
    /// This class represents the models data for an item in an entity
    /// </summary>
    public class DataEntry : IEntityDataItem, INotifyPropertyChanged, IIdentifierProvider, IEquatable<IIdentifierProvider>
    {
        /// <summary>
        /// This constructor will create a data entry that can be populated with raw data or empty data.
        /// </summary>
        /// <param name="dataEntryType">the item entry type</param>
        /// <param name="dataId">encode of the key for this entry, this is the same as the parent entry id</param>
        /// <param name="propertyIds">list of properties that define this entry row</param>
        /// <param name="owner">Definition of the owning entry</param>
        public DataEntry(DataEntryType dataEntryType, Identifier dataId, IEnumerable<Identifier> propertyIds, IEntityDefinition owner)
        {
            // PropertyIds is not checked, and the loop below enumerates it, so a null list fails
            // here rather than on the guard.
            Guard.NullArgument(dataId);
            Guard.NullArgument(owner);

            DataEntryType = dataEntryType;
            Id = dataId;
            Owner = owner;
            PropertyIds = propertyIds;
            IsPlaceHolder = false;
            dataValues = new DataValueKeyedCollection();

            // in some cases we are not guaranteed to have all the values populated.  fill in the blanks.
            foreach (Identifier id in PropertyIds)
            {
                Identifier properyId = id;
                DataValue dataValue = new DataValue(properyId);

                // Only simple properties are searched; an id with no match there gets a value with
                // no currency.
                SimpleEntityDefinitionProperty p = owner.Properties.SimpleProperties.FirstOrDefault(property => property.Id.Equals(properyId));
                // Currency-typed properties start with the default currency code so a new value
                // never lacks a currency.
                if (p != null && p.DataType is CurrencyTypeDefinition)
                    dataValue.CurrencyId = TypeDefinitionService.Current.GetDefaultCurrencyCodeId();

                dataValues.Add(dataValue);
            }
        }

        private DataValueKeyedCollection dataValues;
        /// <summary>
        /// A list of all values associated with this item.
        /// </summary>
        public DataValueKeyedCollection DataValues
        {
            get => dataValues;
            set
            {
                // The equality check comes before the immutability guard, so assigning the same
                // collection again returns without reaching the guard.
                if (Equals(dataValues, value))
                    return;

                Guard.State(IsImmutable, $"Cannot modify an immutable data entry {this}");

                dataValues = value;
                // Listeners are told the whole collection was swapped; changes inside the
                // collection raise no event from this entry.
                OnPropertyChanged();
            }
        }

        private IEnumerable<Identifier> propertyIds;
        /// <summary>
        /// A list of all properties that make up this view item.
        /// </summary>
        public IEnumerable<Identifier> PropertyIds
        {
            get => propertyIds;
            private set
            {
                // A new list instance never equals the old one here, so callers that rebuild the
                // list always raise PropertyChanged.
                if (Equals(PropertyIds, value))
                    return;

                propertyIds = value;
                OnPropertyChanged();
            }
        }

        private DataEntryType dataEntryType;
        /// <summary>
        /// the item entry type.
        /// </summary>
        public DataEntryType DataEntryType
        {
            get => dataEntryType;
            set
            {
                if (dataEntryType == value)
                    return;

                dataEntryType = value;
                OnPropertyChanged();
            }
        }

        private bool immutable;
        /// <summary>
        /// A value indicating if this object is immutable.
        /// </summary>
        public bool IsImmutable
        {
            get => immutable;
            set
            {
                if (immutable == value)
                    return;

                immutable = value;
                OnPropertyChanged();
                // The flag is pushed down to the values collection after listeners hear of the
                // change; a null collection is skipped.
                DataValues.IfNotNull(c => c.IsImmutable = immutable);
            }
        }

        private IEntityDefinition owner;
        /// <summary>
        /// Definition of the owning entry.
        /// </summary>
        public IEntityDefinition Owner
        {
            get => owner;
            private set
            {
                if (Equals(owner, value))
                    return;

                // As in DataValues, an unchanged owner returns before this guard is reached.
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");

                owner = value;
                OnPropertyChanged();
            }
        }

        private Identifier id;
        /// <summary>
        /// Unique Identifier for this entity instance
        /// </summary>
        public Identifier Id
        {
            get => id;
            private set
            {
                if (id == value)
                    return;

                id = value;
                OnPropertyChanged();
            }
        }

        private bool isPlaceHolder;
        /// <summary>
        /// A value indicating that we need to create an empty document to hold information.
        /// </summary>
        public bool IsPlaceHolder
        {
            get => isPlaceHolder;
            set
            {
                if (isPlaceHolder == value)
                    return;

                isPlaceHolder = value;
                OnPropertyChanged();
            }
        }

        private Identifier originatingViewId;
        /// <summary>
        /// Id of the originating view
        /// </summary>
        public Identifier OriginatingViewId
        {
            get => originatingViewId;
            set
            {
                if (originatingViewId == value)
                    return;

                originatingViewId = value;
                OnPropertyChanged();
            }
        }

        private Identifier originatingElementPackId;
        public Identifier OriginatingElementPackId
        {
            get => originatingElementPackId;
            set
            {
                if (originatingElementPackId == value)
                    return;

                originatingElementPackId = value;
                OnPropertyChanged();
            }
        }

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// do a compare of the key value, sort of an IEquals
        /// </summary>
        /// <param name="other">other encode to compare against</param>
        /// <returns>true if the same</returns>
        public bool Equals(IIdentifierProvider other)
        {
            // Equality rests only on Id, so two entries with the same Id but different values
            // compare equal.
            return Equals(Id, other.Id);
        }

        /// <summary>
        /// Changes an existing property id inside a collection of a data entry and keeps the binding data between the propertyIds and datavalues at the same time.
        /// </summary>
        /// <param name="oldPropertyId">The property id that will be replaced</param>
        /// <param name="newPropertyId">The property id that will replace the old one</param>
        public void UpdatePropertyId(Identifier oldPropertyId, Identifier newPropertyId)
        {
            //and when a new properyt is added we need to create a data value for it.

            try
            {
                // An old id that is not present in PropertyIds makes the call do nothing.
                Guard.NullArgument(newPropertyId, nameof(newPropertyId));

                // A null old id means "add": the new id is appended and gets a fresh empty value,
                // with no default currency applied.
                if (oldPropertyId == null)
                {
                    List<Identifier> addedProperyIds = PropertyIds.ToList();
                    addedProperyIds.Add(newPropertyId);
                    PropertyIds = addedProperyIds;
                    DataValues.Add(new DataValue(newPropertyId));
                }
                else if (PropertyIds.Contains(oldPropertyId))
                {
                    // The list is copied and reassigned rather than edited in place, so
                    // PropertyIds stays usable by readers of the old sequence and the setter
                    // raises its event.
                    List<Identifier> updatedProperyIds = PropertyIds.ToList();

                    // Only the first occurrence is replaced; the position is kept, so the order of
                    // properties is unchanged.
                    int index = updatedProperyIds.IndexOf(oldPropertyId);
                    updatedProperyIds[index] = newPropertyId;
                    PropertyIds = updatedProperyIds;

                    // The value is rekeyed through the collection rather than by setting
                    // PropertyId, so the keyed lookup stays in step with the new id.
                    DataValue datavalue = DataValues.FirstOrDefault(dataValue => dataValue.PropertyId == oldPropertyId);
                    if (datavalue != null)
                        DataValues.ChangeKey(datavalue, newPropertyId);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with both ids and then rethrown unchanged, so callers
                // still see the original exception.
                ExceptionLogger.LogException(ex, "updating property Id from [{0}] to [{1}]", oldPropertyId, newPropertyId);
                throw;
            }
        }

        /// <summary>
        /// Removes an association from the datavalue tot hte data entry propertyid
        /// </summary>
        /// <param name="propertyId">The id of the association to remove</param>
        public void RemovePropertyId(Identifier propertyId)
        {
            try
            {
                Guard.NullArgument(propertyId, nameof(propertyId));

                if (PropertyIds.Contains(propertyId))
                {
                    // Only the first occurrence is removed; the list is copied and reassigned so
                    // the setter raises PropertyChanged.
                    List<Identifier> updated = PropertyIds.ToList();
                    updated.Remove(propertyId);
                    PropertyIds = updated;
                }
            }
            catch (Exception ex)
            {
                // Logged with the id, then rethrown as is.
                ExceptionLogger.LogException(ex, "removing property Id [{0}]", propertyId);
                throw;
            }
        }

        /// <summary>
        /// Return a flag indicating if the given object is a DataEntry with an identical ID.
        /// </summary>
        /// <param name="other">The object to compare.</param>
        /// <returns>True if the given object is a data entry with the same ID.</returns>
        public override bool Equals(object other)
        {
            // Do quick reference check to speed test. ...
            if (other == null)
                return false;

            // Any IIdentifierProvider with the same Id is equal, not only another DataEntry.
            if (ReferenceEquals(this, other))
                return true;

            return other is IIdentifierProvider identifierProvider && Equals(identifierProvider);
        }

        /// <summary>
        /// Returns the hash code for this DataEntry, which is based on the ID.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes on Id to agree with Equals; an entry with no Id hashes to 0.
            return Id != null ? Id.GetHashCode() : 0;
        }

        /// <summary>
        /// Returns a string representation of this data entry.
        /// </summary>
        public override string ToString()
        {
            return $"Id: {Id}";
        }

        public DataEntry CopyTo(IEntityDefinition newOwner) // My thinking is that we need to keep the id consistant since there are things that bind to this id
        {
            try
            {
                // The copy keeps the same Id and property list and takes its immutability from the
                // new owner, not from this entry.
                var newEntry = new DataEntry(DataEntryType, Id, PropertyIds, newOwner)
                {
                    IsPlaceHolder = IsPlaceHolder,
                    OriginatingViewId = OriginatingViewId,
                    OriginatingElementPackId = OriginatingElementPackId,
                };

                // The values built by the constructor are replaced by copies of this entry's
                // values, so currencies and data come from the source rather than from defaults.
                var clonedDataValues = new DataValueKeyedCollection();
                foreach (DataValue v in DataValues)
                    clonedDataValues.Add(v.CopyTo(this));

                // Assigning through the property raises PropertyChanged on the new entry.
                newEntry.DataValues = clonedDataValues;
                newEntry.IsImmutable = newOwner.IsImmutable;
                return newEntry;
            }
            catch (Exception ex)
            {
                // Logged with the target owner, then rethrown.
                ExceptionLogger.LogException(ex, "copying data entry into entity [{0}].", newOwner);
                throw;
            }
        }
    }
}
