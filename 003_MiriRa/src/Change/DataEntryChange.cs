using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Data;
using MiriRa.Enumeration;
using MiriRa.Process;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MiriRa.Change
{
    /// <summary>
    /// A data entry change records a change to an underlying data entry that is the source of data for a view.
    /// 
    /// A data entry change contains data value changes.
    /// </summary>
    public class DataEntryChange : ChangeContainer
    {
        /// <summary>
        /// Re-evaluated on every enumeration, so it always mirrors the current contents of the
        /// container.
        /// </summary>
        public IEnumerable<DataValueChange> DataValueChanges => ChangeItems.OfType<DataValueChange>();
        public DataEntryType DataEntryType { get; private set; }

        public Identifier OriginatingViewId { get; set; }
        public Identifier OriginatingElementPackId { get; set; }

        public DataEntryChange(Identifier dataEntryId, ChangeType changeType, DataEntryType dataEntryType) : base(dataEntryId, changeType) 
        {
            // The entry type is fixed at construction; enumeration lookups elsewhere filter on it.
            DataEntryType = dataEntryType;
        }

        #region Add / Remove methods

        /// <summary>
        /// Adds a new data value change to the data entry change's collection of data value changes.
        /// </summary>
        public void AddDataValueChange(DataValueChange dataValueChange)
        {
            try
            {
                AddChangeItem(dataValueChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding data value change [{0}] for data entry change [{1}]", dataValueChange.Id, Id);
                throw;
            }
        }

        /// <summary>
        /// Removes a given data value change from the data entry change's collection of data value changes.
        /// </summary>
        public void RemoveDataValueChange(DataValueChange dataValueChange)
        {
            try
            {
                RemoveChangeItem(dataValueChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing data value change [{0}] from data entry change [{1}]", dataValueChange.Id, Id);
                throw;
            }
        }

        #endregion

        public DataValueChange GetEnumerationKeyValueChange(IEnumerationEntityDefinition enumerationDefinition)
        {
            try
            {
                // Matches a value change whose id equals the enumeration property name, so the key
                // value change is found by name. Returns null when none matches; a null definition
                // or property throws and is logged.
                return DataValueChanges.FirstOrDefault(valueChange => valueChange.Id.Value == enumerationDefinition.EnumerationProperty.Name);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting the [{0}] data value change for data entry change [{1}]", enumerationDefinition.EnumerationProperty.Name, Id);
                throw;
            }
        }
    }
}
