/*
 * Keeps an ordered chain of model change sets for one log. Each change set links to its
 * predecessor through PreviousChangeSetId and is sorted by ChangeSetIndex. A list holds the change
 * sets, and a parallel identifier set mirrors their Ids, so the methods that add, remove or
 * replace change sets update both. A local log chooses its working change set by comparing its own
 * tail with the project log from ChangeHistoryService: it reuses an unpublished local tail or
 * appends a fresh empty one. Cloning round-trips the log through an XML serializer that is
 * resolved lazily from the service factory.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.BoundedContext;
using System.Collections.Generic;
using MiriRa.TypeDefinition;

namespace MiriRa.Change
{
    public class ChangeLog : ModelDefinition<IChangeLog>, IChangeLog
    {
        /// <summary>
        /// Mirrors the Ids held in ChangeSets, so AddChangeSet can detect a replacement with a hash
        /// lookup instead of scanning the list.
        /// </summary>
        private readonly HashSet<Identifier> _changeSetIdentifiers;
        private IChangeHistoryXmlSerializer _changeHistoryXmlSerializer;

        public override ModelType ModelType { get { return ModelType.ChangeLog; } }

        private ChangeLogType _ChangeLogType;

        public ChangeLogType ChangeLogType
        {
            get => _ChangeLogType;
            private set
            {
                if (_ChangeLogType == value)
                    return;

                _ChangeLogType = value;

                OnPropertyChanged();
            }
        }

        public ModelChangeSet LastModelChangeSet
        {
            get
            {
                // An empty list yields null before any sorting is done.
                if (!ChangeSets.IsNotEmpty()) return null;
                return OrderedChangeSets.LastOrDefault();
            }
        }

        /// <summary>
        /// Sorted anew on each read; entries with equal ChangeSetIndex keep their list order
        /// because OrderBy is stable.
        /// </summary>
        public IOrderedEnumerable<ModelChangeSet> OrderedChangeSets => ChangeSets.OrderBy(changeSet => changeSet.ChangeSetIndex);

        private List<ModelChangeSet> _changeSets;

        private List<ModelChangeSet> ChangeSets
        {
            get => _changeSets;
            set
            {
                // Equals compares list references here, so assigning the same instance raises
                // nothing, while a new list also raises notifications for the two views derived
                // from it.
                if (Equals(ChangeSets, value)) return;
                _changeSets = value;
                OnPropertyChanged(nameof(LastModelChangeSet));
                OnPropertyChanged(nameof(OrderedChangeSets));
                OnPropertyChanged(nameof(ChangeSets));
            }
        }

        /// <summary>
        /// Created through the service factory on first use and cached in the field after that.
        /// </summary>
        private IChangeHistoryXmlSerializer ChangeHistoryXmlSerializer => _changeHistoryXmlSerializer
                                                                          ?? (_changeHistoryXmlSerializer = ServiceFactory.Current.Create<IChangeHistoryXmlSerializer>());
        
        public ChangeLog(Identifier identifier, ChangeLogType changeLogType, LibraryDco libraryDco): base(null, identifier, libraryDco)
        {
            _changeSetIdentifiers = new HashSet<Identifier>();
            ChangeLogType = changeLogType;
            ChangeSets = new List<ModelChangeSet>();
        }

        public void AddChangeSet(ModelChangeSet modelChangeSet)
        {
            try
            {
                // Only a change set with no predecessor is chained onto the current tail. For
                // example, a tail at index 3 gives the new one index 4 and the tail's Id as
                // predecessor. A change set that already names a predecessor keeps its own index.
                if (modelChangeSet.PreviousChangeSetId == null
                    && LastModelChangeSet != null)
                {
                    modelChangeSet.PreviousChangeSetId = LastModelChangeSet.Id;
                    modelChangeSet.ChangeSetIndex = LastModelChangeSet.ChangeSetIndex + 1;
                }

                // An Id seen before replaces every list entry with that Id, so the log holds at
                // most one change set per Id.
                if (_changeSetIdentifiers.Contains(modelChangeSet.Id))
                {
                    ChangeSets.RemoveAll(currentChangeSet => currentChangeSet.Id == modelChangeSet.Id);
                }

                ChangeSets.Add(modelChangeSet);

                _changeSetIdentifiers.Add(modelChangeSet.Id);
            }
            catch (Exception ex)
            {
                // Logs with the change set Id, then rethrows the same exception unchanged.
                ex.LogException("adding change set [{0}]", modelChangeSet.Id);
                throw;
            }
        }

        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;                
            }
            catch (Exception ex)
            {
                ex.LogException($"creating type definition");
                throw;
            }
        }

        public ModelChangeSet GetWorkingChangeSet(IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            try
            {
                // Only local logs have a working change set; a log of any other type gets null.
                if (ChangeLogType != ChangeLogType.Local) return null;

                var projectHistory = ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Project, operatingContext, libraryDco);                

                var localWorkingChangeSet = projectHistory.LastModelChangeSet;
                var lastModelChangeSet = LastModelChangeSet;

                if (localWorkingChangeSet != null
                    || lastModelChangeSet != null)
                {

                    // The local tail is reused only when the project log is empty or does not
                    // contain its Id. When the local log is empty, the condition fails and a new
                    // change set is made.
                    if (localWorkingChangeSet == null && lastModelChangeSet != null
                        || localWorkingChangeSet != null && lastModelChangeSet != null
                        && projectHistory.OrderedChangeSets.All(changeSet => changeSet.Id != lastModelChangeSet.Id))
                    {
                        // A tail that the project log lacks is still not reused once the publish
                        // log reports it as published.
                        if (!ChangeHistoryService.Current.RetrievePublishChangeLog().IsModelChangeSetPublished(lastModelChangeSet.Id))
                        {
                            return lastModelChangeSet;
                        }
                    }                    
                }

                return AddEmptyChangeSetAndReturnAsWorkingChangeSet();
            }
            catch (Exception ex)
            {
                ex.LogException($"getting working change set");
                throw;
            }
        }

        public void RemoveChangeSet(ModelChangeSet modelChangeSet)
        {
            try
            {
                // Bridges the gap: the change set that pointed at the removed one now points at
                // its predecessor, while ChangeSetIndex values are left unchanged.
                var succeedingChangeSet = OrderedChangeSets.FirstOrDefault(changeSet => Equals(changeSet.PreviousChangeSetId, modelChangeSet.Id));

                if (succeedingChangeSet != null)
                {
                    succeedingChangeSet.PreviousChangeSetId = modelChangeSet.PreviousChangeSetId;
                }

                ChangeSets.Remove(modelChangeSet);

                _changeSetIdentifiers.Remove(modelChangeSet.Id);

            }
            catch (Exception ex)
            {
                ex.LogException("removing change set [{0}] from change history [{1}]", modelChangeSet.Id, Id);
                throw;
            }
        }

        public void UpdateChangeSetsFrom(IEnumerable<ModelChangeSet> sourceChangeSets, IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            try
            {
                // Local change sets whose Ids are absent from the source are set aside before the
                // list is replaced, so local-only entries survive the update.
                var localChangeSets = ChangeSets.Where(localChangeSet => sourceChangeSets.All(sourceChangeSet => sourceChangeSet.Id != localChangeSet.Id)).ToList();

                ChangeSets = sourceChangeSets.ToList();
                _changeSetIdentifiers.Clear();
                _changeSetIdentifiers.UnionWith(ChangeSets.Select(changeSet => changeSet.Id));

                if (localChangeSets.IsNotEmpty())
                {
                    foreach (var localChangeSet in localChangeSets)
                    {
                        // Each kept change set is rebuilt with no predecessor and index 0, so
                        // AddChangeSet chains it after the current tail. When the source is empty,
                        // the first rebuilt entry keeps index 0 and the next ones chain after it.
                        var changeSet = new ModelChangeSet(localChangeSet.Id, null , 0, ChangeType.None);

                        foreach (var entityChange in localChangeSet.EntityChanges)
                        {
                            changeSet.AddEntityChange(entityChange);
                        }
                        AddChangeSet(changeSet);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogException("updating change sets for change history [{0}]", Id);
                throw;
            }
        }

        public override object Clone()
        {
            try
            {
                // Serializing and then deserializing yields a separate object graph, which is made
                // mutable and flagged as a clone.
                var clone = (ChangeLog)ChangeHistoryXmlSerializer.Deserialize(ChangeHistoryXmlSerializer.Serialize(this), LibraryDefinition.LibraryDco);
                clone.SetImmutability(false);
                clone.IsClone = true;

                return clone;
            }
            catch (Exception ex)
            {
                ex.LogException("creating clone of change history [{0}]", this);
                throw;
            }
        }

        protected override void PerformModelSpecificUpdateFrom(IChangeLog sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Fills the existing list in place, so the ChangeSets setter and its notifications do
            // not run. Entries are copied in the source's index order.
            ChangeSets.Clear();
            _changeSetIdentifiers.Clear();

            foreach (var changeSet in sourceModelDefinition.OrderedChangeSets)
            {
                ChangeSets.Add(changeSet);
                _changeSetIdentifiers.Add(changeSet.Id);
            }

        }

        private ModelChangeSet AddEmptyChangeSetAndReturnAsWorkingChangeSet()
        {
            var lastChangeSet = LastModelChangeSet;
            Identifier previousChangeSetId = null;
            // Starts at -1 so an empty log produces index 0; a tail at index 5 gives 6, with the
            // tail's Id as predecessor.
            int changeSetIndex = -1;

            if (lastChangeSet != null)
            {
                previousChangeSetId = lastChangeSet.Id;
                changeSetIndex = lastChangeSet.ChangeSetIndex;
            }

            // Gets a new Guid Id and is added directly, without the replacement step that
            // AddChangeSet performs.
            var changeSet = new ModelChangeSet(GuidIdentifier.NewGuid, previousChangeSetId, changeSetIndex + 1, ChangeType.None);
            ChangeSets.Add(changeSet);
            _changeSetIdentifiers.Add(changeSet.Id);

            return changeSet;
        }
    }
}
