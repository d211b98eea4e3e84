using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Data;
using MiriRa.Enumeration;
using MiriRa.Process;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace MiriRa.Change
{
    /// <summary>
    /// An entity change records a change to an entity's attributes.
    /// 
    /// <para>Entity changes contain data entry changes and possibly data value changes.</para>
    /// </summary>
    public class EntityChange : PropertiesProviderModelChange
    {
        public IEnumerable<DataEntryChange> DataEntryChanges => ChangeItems.OfType<DataEntryChange>();

        public EntityChange(Identifier entityId, ChangeType changeType) : base(entityId, changeType){ }

        public IEnumerable<DataEntryChange> GetEnumerationEntryKeyValueChanges(IEnumerationEntityDefinition modifiedEnumerationDefinition)
        {
            try
            {
                // A null definition yields null rather than an empty sequence, so callers must
                // check for null. The query is deferred, so errors inside it surface when
                // enumerated, outside this try block. Only updates of enumeration entries whose
                // key value actually differs are returned.
                return modifiedEnumerationDefinition == null ? null : DataEntryChanges.Where(change => change.DataEntryType == DataEntryType.Enumeration && change.ChangeType == ChangeType.Update && change.DataValueChanges.Any(valueChange => valueChange.Id.Value == modifiedEnumerationDefinition.EnumerationProperty.Name && !Equals(valueChange.FromValue, valueChange.ToValue)));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting enumeration entry changes containing key value updates for entity change [{0}]", Id);
                throw;
            }
        }

        #region Add / Remove methods

        /// <summary>
        /// Adds a new data entry change to the entity change's collection of data entry changes.
        /// 
        /// <para>Data entry changes represent changes to entities in tables in the underlying data source that provides data for views.</para>
        /// </summary>
        public void AddDataEntryChange(DataEntryChange dataEntryChange)
        {
            try
            {
                AddChangeItem(dataEntryChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding data entry change [{0}] for entity change [{1}]", dataEntryChange.Id, Id);
                throw;
            }
        }

        /// <summary>
        /// Removes a given data entry change from the entity change's collection of data entry changes.
        /// </summary>
        public void RemoveDataEntryChange(DataEntryChange dataEntryChange)
        {
            try
            {
                RemoveChangeItem(dataEntryChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing data entry change [{0}] from entity change [{1}]", dataEntryChange.Id, Id);
                throw;
            }
        }

        #endregion

        public IEnumerable<DataEntryChange> GetEnumerationEntryDeleteChanges()
        {
            try
            {
                // Deferred query; only enumeration entries marked for deletion are returned, and
                // other entry types are ignored.
                return DataEntryChanges.Where(change => change.DataEntryType == DataEntryType.Enumeration && change.ChangeType == ChangeType.Delete);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting enumeration entry changes that were deleted in entity change [{0}]", Id);
                throw;
            }
        }
    }
}
