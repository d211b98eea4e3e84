/*
 * Holds the entity changes gathered for one edit, stored in the inherited ChangeItems list and
 * read back through EntityChanges, which filters that list by type. The set also stores a
 * predecessor set's identifier and an index, which this class only keeps and never reads. Adding
 * and removing go through the base methods, and failures are logged with both identifiers and
 * rethrown.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Change;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MiriRa.Change
{
    /// <summary>
    /// A change set contains entity changes, data entry changes and data value changes that occur as a result of an edit.
    /// </summary>
    public class ModelChangeSet : ChangeContainer
    {
        public IEnumerable<EntityChange> EntityChanges => ChangeItems.OfType<EntityChange>();

        public Identifier PreviousChangeSetId { get; set; }

        public int ChangeSetIndex { get; set; }

        public ModelChangeSet(Identifier changeSetId, Identifier previousChangeSetId = null, int changeSetIndex = 0, ChangeType changeType = ChangeType.None) : base(changeSetId, changeType)
        {
            PreviousChangeSetId = previousChangeSetId;
            ChangeSetIndex = changeSetIndex;
        }

        /// <summary>
        /// Delegates with a null predecessor and the default index, so new ModelChangeSet(id,
        /// ChangeType.Update) gives PreviousChangeSetId null and ChangeSetIndex 0; the named
        /// argument is needed because changeType is the fourth parameter of the other constructor.
        /// </summary>
        public ModelChangeSet(Identifier changeSetId, ChangeType changeType) : this(changeSetId, null, changeType: changeType) 
        { 
        }

        public void AddEntityChange(EntityChange entityChange)
        {
            try
            {
                AddChangeItem(entityChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding entity change [{0}] for change set [{1}]", entityChange.Id, Id);
                throw;
            }
        }

        public void RemoveEntityChange(EntityChange entityChange)
        {
            try
            {
                RemoveChangeItem(entityChange);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing entity change [{0}] from change set [{1}]", entityChange.Id, Id);
                throw;
            }
        }
    }
}
