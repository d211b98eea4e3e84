/*
 * Keeps change histories for a library (a project log, a local log and a separate publish log
 * file) and moves recorded entity changes between them. Edits to entity, view and view element
 * pack definitions become entity changes in the local log's working change set. BeginModelChange
 * and EndModelChange bracket each edit, so only the outermost call prunes and persists the local
 * log. Publishing walks the local change sets the project log lacks and copies the pending entity
 * changes into a new project change set and a matching new local one. It then repoints the publish
 * log's entity-to-change-set map at the new local set. Undo walks those same unpublished local
 * sets in reverse and appends change sets whose entity changes invert the recorded ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.LocalAuthorizationService.Api;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Utility;
using MiriRa.View;


namespace MiriRa.Change
{
    /// <summary>
    /// One instance is reached through Current, so the Begin/End state fields below are shared by
    /// every LogChange call on it, including nested ones.
    /// </summary>
    [Singleton]
    public class ChangeHistoryService : ModelDefinitionServiceBase<IChangeLog>, IChangeHistoryService
    {
        #region Fields
        /// <summary>
        /// Converts IChangeLog instances to and from XML: Persist serializes with it and
        /// LoadModelDefinitions deserializes with it.
        /// </summary>
        private readonly IChangeHistoryXmlSerializer mChangeHistoryXmlSerializer;

        /// <summary>
        /// Depth of open BeginModelChange calls; only its Count is read. The three fields below are
        /// filled when it goes from 0 to 1 and cleared when it drops back to 0.
        /// </summary>
        private readonly Stack<IChangeLog> mInitiateUpdateCallStack = new Stack<IChangeLog>();
        /// <summary>
        /// Library captured by the outermost BeginModelChange and reused when EndModelChange prunes
        /// and persists.
        /// </summary>
        private LibraryDco mInitiateUpdateLibraryDco;
        /// <summary>
        /// Holds the log of type ChangeLogType.Local found by BeginModelChange; the outermost
        /// EndModelChange prunes and writes it.
        /// </summary>
        private IChangeLog mInitiateUpdateProjectChangeLog;
        /// <summary>
        /// Working change set of that log; the LogChange overloads record entity changes into it
        /// while an edit is open.
        /// </summary>
        private ModelChangeSet mInitiateUpdateWorkingChangeSet;
        #endregion

        /// <summary>
        /// Asks the service factory for the registered singleton on every access rather than
        /// caching it here.
        /// </summary>
        public static IChangeHistoryService Current => ServiceFactory.Current.GetSingleton<IChangeHistoryService>();

        public override ModelType ModelType => ModelType.ChangeLog;

        public ChangeHistoryService(IChangeHistoryXmlSerializer changeHistoryXmlSerializer)
        {
            mChangeHistoryXmlSerializer = changeHistoryXmlSerializer;
        }

        /// <summary>
        /// Brings the local log up to date with the project log: it prunes the local log, merges
        /// the project's ordered change sets into it and writes it. Any failure is logged and
        /// rethrown.
        /// </summary>
        public void SynchronizeLocalChangeHistory(IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            try
            {
                var projectChangeLog = FindByChangeHistoryType(ChangeLogType.Project, operatingContext, libraryDco);
                var localChangeLog = FindByChangeHistoryType(ChangeLogType.Local, operatingContext, libraryDco);

                // Pruning runs before the merge, so UpdateChangeSetsFrom only sees unpublished
                // local sets that still carry change items.
                EnsureIsCheckedOut(localChangeLog, operatingContext, libraryDco);
                localChangeLog.UpdateChangeSetsFrom(projectChangeLog.OrderedChangeSets, operatingContext, libraryDco);

                Persist(localChangeLog);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "synchronizing the local change history");
                throw;
            }
        }

        /// <summary>
        /// Publishes pending entity changes. Each local change set missing from the project log
        /// produces a new project change set and a new local change set with the same Id. The
        /// pending entity, view and element pack changes move into both, and then the project,
        /// local and publish logs are written.
        /// </summary>
        public void UpdateProjectChangeHistory(IOperatingContext operatingContext, LibraryDco libraryDco, IEnumerable<IEditableComponent> pendingChanges, IEnumerable<Identifier> allPendingChangeIds, bool isInitializingProject = false)
        {
            try
            {
                // LoadProjectChangeLog first fetches the latest project log and checks it out when
                // it is version controlled but not available.
                var projectChangeLog = LoadProjectChangeLog(operatingContext, libraryDco);
                var versionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, projectChangeLog);
                // Nothing is changed or written unless a status is known and allows a destructive
                // change; a null status skips the whole update without error.
                if (versionControlStatusInfo != null && versionControlStatusInfo.VersionControlStatus.IsDestructiveChangeAllowed())
                {
                    var publishChangeLog = RetrievePublishChangeLog();
                    // Pending components are split by model type. Entities move directly, while
                    // views and element packs drive the two shadow steps at the end of each loop
                    // pass.
                    var viewDefinitionsWithPendingChanges = pendingChanges.Where(editableComponent => editableComponent.ModelType == ModelType.View).ToList();
                    var viewElementPackDefinitionsWithPendingChanges = pendingChanges.Where(editableComponent => editableComponent.ModelType == ModelType.ViewElementPack).ToList();
                    var entityDefinitionsWithPendingChanges = pendingChanges.Where(editableComponent => editableComponent.ModelType == ModelType.Entity).ToList();
                    var workingChangeLog = FindByChangeHistoryType(ChangeLogType.Local, operatingContext, libraryDco);
                    EnsureIsCheckedOut(workingChangeLog, operatingContext, libraryDco);
                    // Unpublished local sets are those whose Id has no match among the project's
                    // sets. Example: local Ids A, B, C and project Ids A give B then C.
                    var localChangeSetsNotExistingInProjectChangeSet = workingChangeLog.OrderedChangeSets.Where(localChangeSet => projectChangeLog.OrderedChangeSets.All(projectChangeSet => projectChangeSet.Id != localChangeSet.Id)).ToList();

                    if (localChangeSetsNotExistingInProjectChangeSet.IsNotEmpty())
                    {
                        foreach (var localChangeSet in localChangeSetsNotExistingInProjectChangeSet)
                        {
                            ModelChangeSet projectModelChangeSet;
                            // The first project change set gets a null parent and index 0; later
                            // ones chain to the current last set, e.g. last index 4 gives index 5.
                            if (projectChangeLog.LastModelChangeSet == null)
                            {
                                projectModelChangeSet = new ModelChangeSet(GuidIdentifier.NewGuid, null, 0, ChangeType.None);
                            }
                            else
                            {
                                projectModelChangeSet = new ModelChangeSet(GuidIdentifier.NewGuid, projectChangeLog.LastModelChangeSet.Id, projectChangeLog.LastModelChangeSet.ChangeSetIndex + 1, ChangeType.None);
                            }

                            // Always add the new ChangeSet to the project, since it is 
                            // needed there for GetVersion if no relevant entity changes 
                            // need to be published as part of this publish.
                            projectChangeLog.AddChangeSet(projectModelChangeSet);

                            // The local counterpart reuses the project set's Id, which makes the
                            // Id comparison above treat it as already in the project on later
                            // runs. It chains to the local log's last set, e.g. local last index 7
                            // gives index 8.
                            var localModelChangeSet = new ModelChangeSet(projectModelChangeSet.Id, workingChangeLog.LastModelChangeSet.Id, workingChangeLog.LastModelChangeSet.ChangeSetIndex + 1, ChangeType.None);
                            workingChangeLog.AddChangeSet(localModelChangeSet);

                            // Only entities listed as pending are moved; changes to other entities
                            // stay in the old local set and remain unpublished.
                            foreach (var editableComponent in entityDefinitionsWithPendingChanges)
                            {
                                var entityDefinition = (IEntityDefinition)editableComponent;
                                var entityChangeToProcess = localChangeSet.EntityChanges.FirstOrDefault(entityChangeItem => entityChangeItem.Id == entityDefinition.Id);
                                // An entity that is pending but has no change in this particular
                                // local set is skipped for this set.
                                if (entityChangeToProcess != null)
                                {
                                    // The change goes into both new sets first; then the entity
                                    // file is retargeted and saved, the publish map is repointed,
                                    // and only then is the change removed from the old set.
                                    projectModelChangeSet.AddEntityChange(entityChangeToProcess);
                                    localModelChangeSet.AddEntityChange(entityChangeToProcess);
                                    HandleLinkedItems(operatingContext, isInitializingProject, entityDefinition, localModelChangeSet, localChangeSet);
                                    RemapEntityChangeTargetChangeSetIdentifiers(publishChangeLog, entityChangeToProcess, localModelChangeSet, localChangeSet);
                                    localChangeSet.RemoveEntityChange(entityChangeToProcess);
                                }
                            }

                            // The view step runs before the element pack step. View data entries
                            // whose originating pack is also pending are left by the first for the
                            // second to move.
                            CreateEntityChangeShadowData(viewDefinitionsWithPendingChanges, allPendingChangeIds, localChangeSet, projectModelChangeSet, localModelChangeSet, publishChangeLog, operatingContext);
                            CreateEntityChangeShadowAuthorization(viewElementPackDefinitionsWithPendingChanges, localChangeSet, projectModelChangeSet, localModelChangeSet, publishChangeLog, operatingContext);
                        }
                    }

                    // Prunes again so that old local sets emptied by the moves above are dropped
                    // before the three logs are written.
                    EnsureIsCheckedOut(workingChangeLog, operatingContext, libraryDco);
                    Persist(projectChangeLog);
                    Persist(workingChangeLog);
                    Persist(publishChangeLog);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating the project change history");
                throw;
            }
        }

        /// <summary>
        /// Enables version control tracking for the project log when a later version exists.
        /// Separately, it fetches the latest version whenever the project log is not the latest.
        /// </summary>
        public void EnsureHasLatestProjectChangeHistory(IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            try
            {
                var projectChangeLog = FindByChangeHistoryType(ChangeLogType.Project, operatingContext, libraryDco);
                var versionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, projectChangeLog);
                if (versionControlStatusInfo != null && versionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.LaterVersionExists))
                {
                    LibraryDefinitionService.Current.EnableVersionControlTracking(projectChangeLog, ProjectDefinition.Current);
                }

                if (!ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current, projectChangeLog))
                {
                    ProjectDefinitionService.Current.GetLatestVersion(ProjectDefinition.Current, projectChangeLog);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "ensuring the latest project change history exists on the local file system");
                throw;
            }
        }

        /// <summary>
        /// Deserializes each DCO's XML with its library and registers the result under the log's
        /// Id. The first failure is logged and rethrown, and logs added before it stay registered.
        /// </summary>
        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    var changeLog = mChangeHistoryXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
                    ModelDefinitions.Add(changeLog.Id, changeLog, operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "loading change histories");
                throw;
            }
        }

        /// <summary>
        /// Returns the first loaded log of the given type. If none is loaded, a new log is built
        /// whose Id is the type name plus "ChangeLog", e.g. "LocalChangeLog". That log is written
        /// and registered only when no file exists at its path; if a file exists but no log of that
        /// type is loaded, the result is null.
        /// </summary>
        public IChangeLog FindByChangeHistoryType(ChangeLogType changeLogType, IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            try
            {
                var changeHistory = RetrieveDefinitions(operatingContext).FirstOrDefault(item => item.ChangeLogType == changeLogType);
                if (changeHistory == null)
                {
                    var tempChangeHistory = new ChangeLog(Identifier.Parse(changeLogType.ToString() + "ChangeLog"), changeLogType, libraryDco);
                    if (!FileSystemAccessService.Current.FileExists(tempChangeHistory.PersistencePathDetails.GetPersistencePath()))
                    {
                        Persist(tempChangeHistory);
                        ModelDefinitions.Add(tempChangeHistory.Id, tempChangeHistory, operatingContext);
                        // The query is repeated so that the instance returned is the one now held
                        // by the definitions, not the temporary object.
                        changeHistory = RetrieveDefinitions(operatingContext).FirstOrDefault(item => item.ChangeLogType == changeLogType);
                    }
                }

                return changeHistory;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding change history of type: '{0}'", changeLogType);
                throw;
            }
        }

        /// <summary>
        /// View edits are recorded only when the project uses authorization. They become changes to
        /// authorization entities in the shared working change set.
        /// </summary>
        public void LogChange(IViewDefinition originalDefinition, IViewDefinition changedDefinition, IOperatingContext operatingContext)
        {
            try
            {
                if (ProjectDefinition.Current.UsesAuthorization)
                {
                    BeginModelChange(operatingContext);
                    RecordChanges(originalDefinition, changedDefinition, mInitiateUpdateWorkingChangeSet, operatingContext);
                    EndModelChange(operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating change history for [{0}]", changedDefinition);
                throw;
            }
        }

        /// <summary>
        /// Has the same authorization gate. The pack change is expanded into authorization changes
        /// for each view that depends on the pack.
        /// </summary>
        public void LogChange(IViewElementPackDefinition originalDefinition, IViewElementPackDefinition changedDefinition, IOperatingContext operatingContext)
        {
            try
            {
                if (ProjectDefinition.Current.UsesAuthorization)
                {
                    BeginModelChange(operatingContext);
                    LogChange(originalDefinition, changedDefinition, mInitiateUpdateWorkingChangeSet, operatingContext);
                    EndModelChange(operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating change history for [{0}]", changedDefinition);
                throw;
            }
        }

        /// <summary>
        /// Entity edits are recorded whatever the authorization setting, into the working change
        /// set opened by BeginModelChange.
        /// </summary>
        public void LogChange(IEntityDefinition originalDefinition, IEntityDefinition changedDefinition, IOperatingContext operatingContext)
        {
            try
            {
                BeginModelChange(operatingContext);
                LogChange(originalDefinition, changedDefinition, mInitiateUpdateWorkingChangeSet);
                EndModelChange(operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating change history for [{0}]", changedDefinition);
                throw;
            }
        }

        /// <summary>
        /// Serializes the log, passes the target file's read-only state to Guard.State, creates the
        /// parent directory and saves the XML without indentation.
        /// </summary>
        public override void Persist(IChangeLog changeLog)
        {
            try
            {
                var xDocument = mChangeHistoryXmlSerializer.Serialize(changeLog);
                var changeLogPath = changeLog.PersistencePathDetails.GetPersistencePath();
                Guard.State(FileSystemAccessService.Current.IsReadOnly(changeLogPath), "Cannot save to a read-only file.");
                FileSystemAccessService.Current.CreateDirectory(Path.GetDirectoryName(changeLogPath));
                xDocument.Save(changeLogPath, SaveOptions.DisableFormatting);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting change history [{0}]", changeLog);
                throw;
            }
        }

        /// <summary>
        /// Appends Undo change sets to the local log for the requested entities, views and element
        /// packs. The changes are taken from local change sets the project log does not contain.
        /// </summary>
        public void UndoLocalChanges(List<IEntityDefinition> entityDefinitionsWithUndoChanges, IOperatingContext operatingContext, LibraryDco libraryDco, List<IViewDefinition> viewDefinitionsWithUndoChanges, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges)
        {
            try
            {
                var publishChangeLog = RetrievePublishChangeLog();
                var projectChangeLog = FindByChangeHistoryType(ChangeLogType.Project, operatingContext, libraryDco);
                var localChangeLog = FindByChangeHistoryType(ChangeLogType.Local, operatingContext, libraryDco);
                // These are the local change sets whose Id the project log lacks, the same
                // selection that publishing uses.
                var projectChangeSetsNotExistingInLocalChangeSet = localChangeLog.OrderedChangeSets.Where(localChangeSet => projectChangeLog.OrderedChangeSets.All(projectChangeSet => projectChangeSet.Id != localChangeSet.Id)).ToList();

                // Reversed, so the sets are visited in the opposite of OrderedChangeSets order.
                projectChangeSetsNotExistingInLocalChangeSet.Reverse();

                if (projectChangeSetsNotExistingInLocalChangeSet.IsNotEmpty())
                {
                    foreach (var projectChangeSet in projectChangeSetsNotExistingInLocalChangeSet)
                    {
                        var localEntityChanges = CreateUndoLocalModelChangeWithMissingEntityChanges(entityDefinitionsWithUndoChanges, projectChangeSet, publishChangeLog, localChangeLog, viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges);

                        // Null means no requested entity in that set qualified, so no empty Undo
                        // set is appended.
                        if (localEntityChanges != null)
                        {
                            localChangeLog.AddChangeSet(localEntityChanges);
                        }
                    }
                }

                // Pruning after the append drops Undo sets and unpublished sets that ended up with
                // no change items before the log is written.
                EnsureIsCheckedOut(localChangeLog, operatingContext, libraryDco);
                Persist(localChangeLog);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "undoing changes in the local change history");
                throw;
            }
        }

        /// <summary>
        /// Creates a publish log file holding only the root element on first use, then always
        /// parses the file back. The returned object therefore reflects what is on disk.
        /// </summary>
        public PublishChangeLog RetrievePublishChangeLog()
        {
            try
            {
                var changeLogFilePath = PublishChangeLogPath;
                if (!FileSystemAccessService.Current.FileExists(changeLogFilePath))
                {
                    var xDocumentBlank = GenerateNewPublishChangeLogXDocument(null);
                    FileSystemAccessService.Current.EnsureFileExists(changeLogFilePath);
                    Persist(xDocumentBlank, changeLogFilePath);
                }

                var xDocument = XDocument.Parse(FileSystemAccessService.Current.ReadAllText(changeLogFilePath));
                return CreatePublishChangeLogFromXml(xDocument);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving the publish change log");
                throw;
            }
        }

        /// <summary>
        /// Regenerates the whole document from the in-memory map and writes it to the path the log
        /// carries.
        /// </summary>
        public void Persist(PublishChangeLog publishChangeLog)
        {
            try
            {
                Persist(GenerateNewPublishChangeLogXDocument(publishChangeLog), publishChangeLog.PersistencePath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting publish change log [{0}]", publishChangeLog);
                throw;
            }
        }

        /// <summary>
        /// Records authorization changes caused by an element pack edit in every view that uses the
        /// pack.
        /// </summary>
        public void LogChange(IViewElementPackDefinition originalDefinition, IViewElementPackDefinition changedDefinition, ModelChangeSet workingChangeSet, IOperatingContext operatingContext)
        {
            try
            {
                var viewDefinitionsUsingElementPack = new List<IViewDefinition>();
                // When the pack was deleted, changedDefinition is null and the original's Id
                // identifies the dependents.
                var elementPackId = changedDefinition != null ? changedDefinition.Id : originalDefinition.Id;
                foreach (var viewDefinition in ViewDefinitionService.Current.RetrieveDefinitions(operatingContext).ToList())
                {
                    if (((IViewElementContainerDefinition)viewDefinition).RetrieveViewElementPackDependencies().Any(elementPack => elementPack.Id == elementPackId))
                    {
                        viewDefinitionsUsingElementPack.Add(viewDefinition);
                    }
                }

                foreach (var viewDefinition in viewDefinitionsUsingElementPack)
                {
                    // Both clones come from the same current view, so any authorization difference
                    // comes only from passing the changed pack; a deleted pack passes null.
                    var cloneableViewDefinition = (ICloneable)viewDefinition;
                    var originalViewDefinition = (IViewDefinition)cloneableViewDefinition.Clone();
                    var changedViewDefinition = (IViewDefinition)cloneableViewDefinition.Clone();
                    var changedElementPack = changedDefinition != null ? (IViewElementPackDefinition)((ICloneable)changedDefinition).Clone() : null;
                    RecordChanges(originalViewDefinition, changedViewDefinition, workingChangeSet, operatingContext, changedElementPack);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating change history for [{0}]", changedDefinition);
                throw;
            }
        }

        /// <summary>
        /// Records one entity edit in the given change set. A change already present in the set for
        /// the same entity is reused, so repeated edits within one set accumulate in a single
        /// EntityChange.
        /// </summary>
        public void LogChange(IEntityDefinition originalDefinition, IEntityDefinition changedDefinition, ModelChangeSet workingChangeSet)
        {
            try
            {
                if (changedDefinition != null)
                {
                    var entityChange = workingChangeSet.EntityChanges.FirstOrDefault(entityChangeItem => entityChangeItem.Id == changedDefinition.Id);
                    if (entityChange == null)
                    {
                        // A first edit with no original is an Add; any other first edit is an
                        // Update.
                        var changeType = originalDefinition == null ? ChangeType.Add : ChangeType.Update;
                        entityChange = new EntityChange(changedDefinition.Id, changeType);
                        workingChangeSet.AddEntityChange(entityChange);
                    }

                    ChangeDetectionService.Current.DetectEntityChanges(originalDefinition, changedDefinition, entityChange);
                    // Stamps the definition with the change set it was recorded in;
                    // HandleLinkedItems later compares this Id with the old local set during
                    // publishing.
                    changedDefinition.TargetChangeSetId = workingChangeSet.Id;
                }
                else
                {
                    // For a deletion, any earlier Add or Update for the entity in this set is
                    // discarded and replaced by a fresh Delete built from the original.
                    var entityChange = workingChangeSet.EntityChanges.FirstOrDefault(entityChangeItem => entityChangeItem.Id == originalDefinition.Id);
                    if (entityChange != null)
                    {
                        workingChangeSet.RemoveEntityChange(entityChange);
                    }

                    entityChange = new EntityChange(originalDefinition.Id, ChangeType.Delete);
                    workingChangeSet.AddEntityChange(entityChange);
                    ChangeDetectionService.Current.DetectEntityChanges(originalDefinition, null, entityChange);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating change history for [{0}]", changedDefinition);
                throw;
            }
        }
        #region Private Implementation
        /// <summary>
        /// During publishing, keeps the entity definition pointing at the new local change set and
        /// checks it out when it is version controlled but not available. It then saves the
        /// definition unless the status marks it deleted.
        /// </summary>
        private static void HandleLinkedItems(IOperatingContext operatingContext, bool isInitializingProject, IEntityDefinition entityDefinition, ModelChangeSet localModelChangeSet, ModelChangeSet localChangeSet)
        {
            // During project initialization every moved entity is retargeted unconditionally;
            // otherwise only entities still targeting the old local set are.
            if (isInitializingProject)
            {
                entityDefinition.TargetChangeSetId = localModelChangeSet.Id;
            }
            else if (Equals(entityDefinition.TargetChangeSetId, localChangeSet.Id))
            {
                // This is a work in progress entity (not updated in the project)
                // and thus the TargetChangeSetId needs to be updated to point to the
                // new identifier also assigned to the localModelChangeSet (meaning
                // the project changeset and the local changeset have distinct ids)
                var workingEntityDefinition = (IEntityDefinition)((ICloneable)entityDefinition).Clone();
                // The new target is set on a clone and copied onto the live definition through
                // UpdateFrom.
                workingEntityDefinition.TargetChangeSetId = localModelChangeSet.Id;
                entityDefinition.UpdateFrom(workingEntityDefinition, operatingContext);
            }

            var versionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, entityDefinition);
            if (versionControlStatusInfo != null && !versionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Available) && versionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.VersionControlled))
            {
                LibraryDefinitionService.Current.CheckOut(entityDefinition, ProjectDefinition.Current);
            }

            // When no status is known the definition is still saved.
            if (versionControlStatusInfo == null || !versionControlStatusInfo.IsDelete)
            {
                EntityDefinitionService.Current.Persist(entityDefinition);
            }
        }

        /// <summary>
        /// For each requested entity that has a change in the set, it compares the set's index with
        /// the index of the change set recorded for the entity in the publish map. If the set's
        /// index is smaller or equal, an inverse change goes into a new Undo set; otherwise the
        /// change is removed from the set. Example: set index 3 with recorded index 5 is undone;
        /// with recorded index 2 it is removed.
        /// </summary>
        private static ModelChangeSet CreateUndoLocalModelChangeWithMissingEntityChanges(List<IEntityDefinition> entityDefinitionsWithUndoChanges, ModelChangeSet projectChangeSet, PublishChangeLog publishChangeLog, IChangeLog localChangeLog, List<IViewDefinition> viewDefinitionsWithUndoChanges, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges)
        {
            ModelChangeSet localModelChangeSet = null;

            foreach (var editableComponent in entityDefinitionsWithUndoChanges)
            {
                var workingEntityToProjectComparison = projectChangeSet.EntityChanges.FirstOrDefault(entityItem => entityItem.Id == editableComponent.Id);
                if (workingEntityToProjectComparison != null)
                {
                    if (publishChangeLog.PublishedEntities.Any(publishedEntity => publishedEntity.Key == workingEntityToProjectComparison.Id))
                    {
                        var publishedChangeSetIdForEntity = publishChangeLog.PublishedEntities[workingEntityToProjectComparison.Id];
                        var projectIndexOfEntityChangeSet = projectChangeSet.ChangeSetIndex;
                        // First requires the recorded change set Id to be present in the local
                        // log; otherwise it throws.
                        var index = localChangeLog.OrderedChangeSets.First(changeSet => changeSet.Id == publishedChangeSetIdForEntity).ChangeSetIndex;

                        if (projectIndexOfEntityChangeSet <= index)
                        {
                            if (localModelChangeSet == null)
                            {
                                // Created lazily, so a set with nothing to undo returns null
                                // unless the authorization step below creates it.
                                localModelChangeSet = new ModelChangeSet(GuidIdentifier.NewGuid, ChangeType.Undo);
                            }
                            // A change type other than Add, Update or Delete still creates the
                            // Undo set but adds nothing to it.
                            switch (workingEntityToProjectComparison.ChangeType)
                            {
                                case ChangeType.Add:
                                    localModelChangeSet.AddEntityChange(ProcessUndoChangesAddEntityChange(workingEntityToProjectComparison));
                                    break;
                                case ChangeType.Update:
                                    localModelChangeSet.AddEntityChange(ProcessUndoChangesUpdateEntityChange(workingEntityToProjectComparison));
                                    break;
                                case ChangeType.Delete:
                                    localModelChangeSet.AddEntityChange(DeletingEntityAddUndoChanges(workingEntityToProjectComparison));
                                    break;
                            }
                        }
                        else
                        {
                            projectChangeSet.RemoveEntityChange(workingEntityToProjectComparison);
                        }
                    }
                    else
                    {
                        // An entity absent from the publish map has its change removed from the
                        // set rather than inverted.
                        projectChangeSet.RemoveEntityChange(workingEntityToProjectComparison);
                    }
                }
            }

            // Authorization entities reached through views and packs are handled afterwards with
            // the same index rule and may create the Undo set themselves.
            localModelChangeSet = UpdateViewAuthorizationsForUndoChanges(projectChangeSet, publishChangeLog, localChangeLog, viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges, localModelChangeSet);
            return localModelChangeSet;
        }

        /// <summary>
        /// Applies the publish index rule to changes of view authorization entities in the set. It
        /// only runs when views or packs were given and the set has entity changes.
        /// </summary>
        private static ModelChangeSet UpdateViewAuthorizationsForUndoChanges(ModelChangeSet projectChangeSet, PublishChangeLog publishChangeLog, IChangeLog localChangeLog, List<IViewDefinition> viewDefinitionsWithUndoChanges, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges, ModelChangeSet localModelChangeSet)
        {
            if (viewDefinitionsWithUndoChanges.IsNotEmpty() || viewElementPackDefinitionsWithUndoChanges.IsNotEmpty())
            {
                if (projectChangeSet.EntityChanges.IsNotEmpty())
                {
                    var shadowDataEntityIds = new List<Identifier>() { SystemIdentifiers.ViewAuthorizationId, SystemIdentifiers.ViewElementAuthorizationId, SystemIdentifiers.ViewBehaviorAuthorizationId };

                    foreach (var entityChange in projectChangeSet.EntityChanges)
                    {
                        // Changes whose entity cannot be found are skipped.
                        var entityDefinition = EntityDefinitionService.Current.FindById(entityChange.Id);
                        if (entityDefinition != null)
                        {
                            // The root is the last ancestor sharing the entity's Name; only
                            // entities whose root is one of the three system authorization
                            // entities are processed.
                            var rootEntity = EntityDefinitionService.Current.FindAncestorGraph(entityDefinition).LastOrDefault(currentEntityDefinition => ((INamespaceProvider)currentEntityDefinition).Name == ((INamespaceProvider)entityDefinition).Name);
                            if (rootEntity != null && shadowDataEntityIds.Contains(rootEntity.Id))
                            {
                                if (publishChangeLog.PublishedEntities.Any(publishedEntity => publishedEntity.Key == entityChange.Id))
                                {
                                    var publishedChangeSetIdForEntity = publishChangeLog.PublishedEntities[entityChange.Id];
                                    var projectIndexOfEntityChangeSet = projectChangeSet.ChangeSetIndex;
                                    var index = localChangeLog.OrderedChangeSets.First(changeSet => changeSet.Id == publishedChangeSetIdForEntity).ChangeSetIndex;

                                    // Same rule as for entities: undo when this set's index is at
                                    // most the index of the recorded change set.
                                    if (projectIndexOfEntityChangeSet <= index)
                                    {
                                        if (localModelChangeSet == null)
                                        {
                                            localModelChangeSet = new ModelChangeSet(GuidIdentifier.NewGuid, ChangeType.Undo);
                                        }

                                        switch (entityChange.ChangeType)
                                        {
                                            case ChangeType.Add:
                                                // These filtered helpers invert only data entries
                                                // that came from the listed views or packs.
                                                localModelChangeSet.AddEntityChange(AddEntityChange(entityChange, viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges));
                                                break;
                                            case ChangeType.Update:
                                                localModelChangeSet.AddEntityChange(ProcessUndoChangesUpdateEntityChange(entityChange, viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges));
                                                break;
                                            case ChangeType.Delete:
                                                localModelChangeSet.AddEntityChange(DeletingEntityAddUndoChanges(entityChange, viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // When not undone, only the data entries from the listed
                                        // views and packs are stripped; the entity change itself
                                        // stays in the set.
                                        RemoveBadRecordChanges(viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges, entityChange);
                                    }
                                }
                                else
                                {
                                    RemoveBadRecordChanges(viewDefinitionsWithUndoChanges, viewElementPackDefinitionsWithUndoChanges, entityChange);
                                }
                            }
                        }
                    }
                }
            }

            return localModelChangeSet;
        }

        /// <summary>
        /// Removes from the entity change each data entry change whose originating view is listed,
        /// or else whose originating element pack is listed; the two Id lists are built once up
        /// front.
        /// </summary>
        private static void RemoveBadRecordChanges(List<IViewDefinition> viewDefinitionsWithUndoChanges, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges, EntityChange entityChange)
        {
            var viewIds = viewDefinitionsWithUndoChanges.Select(view => view.Id).ToList();
            var elementPackIds = viewElementPackDefinitionsWithUndoChanges.Select(elementPack => elementPack.Id).ToList();

            foreach (var dataEntryChange in entityChange.DataEntryChanges)
            {
                if (dataEntryChange.OriginatingViewId != null && viewIds.Contains(dataEntryChange.OriginatingViewId))
                {
                    entityChange.RemoveDataEntryChange(dataEntryChange);
                }
                else if (dataEntryChange.OriginatingElementPackId != null && elementPackIds.Contains(dataEntryChange.OriginatingElementPackId))
                {
                    entityChange.RemoveDataEntryChange(dataEntryChange);
                }
            }
        }

        /// <summary>
        /// Inverts a Delete as an Add entity change. Each selected data entry becomes an Add whose
        /// values take the deleted From values as To, e.g. From "x" becomes To "x". All entries are
        /// selected when both lists are null or empty; otherwise only entries whose originating
        /// view or pack is listed are selected.
        /// </summary>
        private static EntityChange DeletingEntityAddUndoChanges(EntityChange entityChange, List<IViewDefinition> viewDefinitionsWithUndoChanges = null, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges = null)
        {
            var entityChangeToAddUndoChanges = new EntityChange(entityChange.Id, ChangeType.Add);
            foreach (var dataEntryChange in entityChange.DataEntryChanges)
            {
                var doUndoDataEntryChange = false;
                if (viewDefinitionsWithUndoChanges.IsNullOrEmpty() && viewElementPackDefinitionsWithUndoChanges.IsNullOrEmpty())
                {
                    doUndoDataEntryChange = true;
                }

                if (!doUndoDataEntryChange && viewDefinitionsWithUndoChanges.IsNotEmpty() && viewDefinitionsWithUndoChanges.Any(view => view.Id == dataEntryChange.OriginatingViewId))
                {
                    doUndoDataEntryChange = true;
                }

                if (!doUndoDataEntryChange && viewElementPackDefinitionsWithUndoChanges.IsNotEmpty() && viewElementPackDefinitionsWithUndoChanges.Any(view => view.Id == dataEntryChange.OriginatingElementPackId))
                {
                    doUndoDataEntryChange = true;
                }

                if (doUndoDataEntryChange)
                {
                    var newDataEntry = new DataEntryChange(dataEntryChange.Id, ChangeType.Add, dataEntryChange.DataEntryType);
                    entityChangeToAddUndoChanges.AddDataEntryChange(newDataEntry);
                    foreach (var dataValueChange in dataEntryChange.DataValueChanges)
                    {
                        var newDataValueChange = new DataValueChange(dataValueChange.Id, ChangeType.None) { ToCurrencyId = dataValueChange.FromCurrencyId, ToValue = dataValueChange.FromValue, ToDataTypeId = dataValueChange.FromDataTypeId };
                        newDataEntry.AddDataValueChange(newDataValueChange);
                    }
                }
            }

            return entityChangeToAddUndoChanges;
        }

        /// <summary>
        /// Inverts an Update. Data entries that were Add become Delete, Delete becomes Add and
        /// Update stays; any other type becomes None. Entries are selected the same way as in
        /// DeletingEntityAddUndoChanges.
        /// </summary>
        private static EntityChange ProcessUndoChangesUpdateEntityChange(EntityChange entityChange, List<IViewDefinition> viewDefinitionsWithUndoChanges = null, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges = null)
        {
            var entityChangeToAddUndoChanges = new EntityChange(entityChange.Id, ChangeType.Update);
            foreach (var dataEntryChange in entityChange.DataEntryChanges)
            {
                var doUndoDataEntryChange = false;
                if (viewDefinitionsWithUndoChanges.IsNullOrEmpty() && viewElementPackDefinitionsWithUndoChanges.IsNullOrEmpty())
                {
                    doUndoDataEntryChange = true;
                }

                if (!doUndoDataEntryChange && viewDefinitionsWithUndoChanges.IsNotEmpty() && viewDefinitionsWithUndoChanges.Any(view => view.Id == dataEntryChange.OriginatingViewId))
                {
                    doUndoDataEntryChange = true;
                }

                if (!doUndoDataEntryChange && viewElementPackDefinitionsWithUndoChanges.IsNotEmpty() && viewElementPackDefinitionsWithUndoChanges.Any(view => view.Id == dataEntryChange.OriginatingElementPackId))
                {
                    doUndoDataEntryChange = true;
                }

                if (doUndoDataEntryChange)
                {
                    ChangeType changeType = ChangeType.None;
                    switch (dataEntryChange.ChangeType)
                    {
                        case ChangeType.Add:
                            changeType = ChangeType.Delete;
                            break;
                        case ChangeType.Update:
                            changeType = ChangeType.Update;
                            break;
                        case ChangeType.Delete:
                            changeType = ChangeType.Add;
                            break;
                    }

                    var newDataEntry = new DataEntryChange(dataEntryChange.Id, changeType, dataEntryChange.DataEntryType);
                    entityChangeToAddUndoChanges.AddDataEntryChange(newDataEntry);
                    foreach (var dataValueChange in dataEntryChange.DataValueChanges)
                    {
                        var newDataValueChange = new DataValueChange(dataValueChange.Id, ChangeType.None);

                        // Callers here only pass Update entity changes, so the Update branch runs
                        // and swaps From and To, e.g. From 10, To 12 becomes From 12, To 10.
                        switch (entityChange.ChangeType)
                        {
                            case ChangeType.Add:
                                newDataValueChange.FromCurrencyId = dataValueChange.ToCurrencyId;
                                newDataValueChange.FromValue = dataValueChange.ToValue;
                                newDataValueChange.FromDataTypeId = dataValueChange.ToDataTypeId;
                                break;
                            case ChangeType.Update:
                                newDataValueChange.FromCurrencyId = dataValueChange.ToCurrencyId;
                                newDataValueChange.FromValue = dataValueChange.ToValue;
                                newDataValueChange.FromDataTypeId = dataValueChange.ToDataTypeId;
                                newDataValueChange.ToCurrencyId = dataValueChange.FromCurrencyId;
                                newDataValueChange.ToValue = dataValueChange.FromValue;
                                newDataValueChange.ToDataTypeId = dataValueChange.FromDataTypeId;
                                break;
                            case ChangeType.Delete:
                                newDataValueChange.ToCurrencyId = dataValueChange.FromCurrencyId;
                                newDataValueChange.ToValue = dataValueChange.FromValue;
                                newDataValueChange.ToDataTypeId = dataValueChange.FromDataTypeId;
                                break;
                        }

                        newDataEntry.AddDataValueChange(newDataValueChange);
                    }
                }
            }

            return entityChangeToAddUndoChanges;
        }

        /// <summary>
        /// Inverts an Add without filtering: the entity and every data entry become Delete, and
        /// each value's From is taken from the old To.
        /// </summary>
        private static EntityChange ProcessUndoChangesAddEntityChange(EntityChange entityChange)
        {
            var entityChangeToAddUndoChanges = new EntityChange(entityChange.Id, ChangeType.Delete);
            foreach (var dataEntryChange in entityChange.DataEntryChanges)
            {
                var newDataEntry = new DataEntryChange(dataEntryChange.Id, ChangeType.Delete, dataEntryChange.DataEntryType);
                entityChangeToAddUndoChanges.AddDataEntryChange(newDataEntry);
                foreach (var dataValueChange in dataEntryChange.DataValueChanges)
                {
                    var newDataValueChange = new DataValueChange(dataValueChange.Id, ChangeType.None) { FromCurrencyId = dataValueChange.ToCurrencyId, FromValue = dataValueChange.ToValue, FromDataTypeId = dataValueChange.ToDataTypeId };
                    newDataEntry.AddDataValueChange(newDataValueChange);
                }
            }

            return entityChangeToAddUndoChanges;
        }

        /// <summary>
        /// Filtered inverse of an Add for authorization entities. Selected entries become Delete
        /// entries with From set to the old To. If any entry is not selected, the result is
        /// recreated as an Update, e.g. three entries with one from an unlisted view give an Update
        /// holding two Delete entries.
        /// </summary>
        private static EntityChange AddEntityChange(EntityChange entityChange, List<IViewDefinition> viewDefinitionsWithUndoChanges = null, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges = null)
        {
            var entityChangeToAddUndoChanges = new EntityChange(entityChange.Id, ChangeType.Delete);
            // Entries are collected first and attached after the loop, because the entity change
            // may be replaced by a new Update instance inside it; attaching earlier would lose
            // them.
            var dataEntryChangesToAdd = new List<DataEntryChange>();
            foreach (var dataEntryChange in entityChange.DataEntryChanges)
            {
                var doUndoDataEntryChange = false;
                if (viewDefinitionsWithUndoChanges.IsNullOrEmpty() && viewElementPackDefinitionsWithUndoChanges.IsNullOrEmpty())
                {
                    doUndoDataEntryChange = true;
                }

                if (!doUndoDataEntryChange && viewDefinitionsWithUndoChanges.IsNotEmpty() && viewDefinitionsWithUndoChanges.Any(view => view.Id == dataEntryChange.OriginatingViewId))
                {
                    doUndoDataEntryChange = true;
                }

                if (!doUndoDataEntryChange && viewElementPackDefinitionsWithUndoChanges.IsNotEmpty() && viewElementPackDefinitionsWithUndoChanges.Any(view => view.Id == dataEntryChange.OriginatingElementPackId))
                {
                    doUndoDataEntryChange = true;
                }

                if (doUndoDataEntryChange)
                {
                    var newDataEntry = new DataEntryChange(dataEntryChange.Id, ChangeType.Delete, dataEntryChange.DataEntryType);
                    dataEntryChangesToAdd.Add(newDataEntry);
                    foreach (var dataValueChange in dataEntryChange.DataValueChanges)
                    {
                        var newDataValueChange = new DataValueChange(dataValueChange.Id, ChangeType.None) { FromCurrencyId = dataValueChange.ToCurrencyId, FromValue = dataValueChange.ToValue, FromDataTypeId = dataValueChange.ToDataTypeId };
                        newDataEntry.AddDataValueChange(newDataValueChange);
                    }
                }
                else
                {
                    entityChangeToAddUndoChanges = new EntityChange(entityChange.Id, ChangeType.Update);
                }
            }

            foreach (var dataEntryChange in dataEntryChangesToAdd)
            {
                entityChangeToAddUndoChanges.AddDataEntryChange(dataEntryChange);
            }

            return entityChangeToAddUndoChanges;
        }

        /// <summary>
        /// For each pending view, moves the data entries that view originated out of the old local
        /// set into the new project and local sets. It then repoints the publish map for those
        /// entities and for the authorization entities.
        /// </summary>
        private static void CreateEntityChangeShadowData(List<IEditableComponent> viewDefinitionsWithPendingChanges, IEnumerable<Identifier> allPendingChangeIds, ModelChangeSet localChangeSet, ModelChangeSet projectModelChangeSet, ModelChangeSet localModelChangeSet, PublishChangeLog publishChangeLog, IOperatingContext operatingContext)
        {
            var viewEntityIdsForModifiedShadowData = new List<Tuple<Identifier, Identifier>>();
            foreach (var viewDefinition in viewDefinitionsWithPendingChanges)
            {
                // Entity changes in the old local set with at least one data entry from this view.
                var entityChanges = localChangeSet.EntityChanges.Where(change => change.DataEntryChanges.Any(dataChange => dataChange.OriginatingViewId == viewDefinition.Id)).ToList();
                if (entityChanges.IsNotEmpty())
                {
                    foreach (var entityChange in entityChanges)
                    {
                        if (entityChange != null)
                        {
                            // Reuses the entity change already placed in the new project set for
                            // this entity, or starts one with the old change's type.
                            var savedEntityChanges = projectModelChangeSet.EntityChanges.FirstOrDefault(change => change.Id == entityChange.Id);
                            if (savedEntityChanges == null)
                            {
                                savedEntityChanges = new EntityChange(entityChange.Id, entityChange.ChangeType);
                            }

                            var viewDataEntryChanges = entityChange.DataEntryChanges.Where(dataChange => dataChange.OriginatingViewId == viewDefinition.Id).ToList();
                            // Entries whose originating element pack is also pending are excluded
                            // here so that CreateEntityChangeShadowAuthorization moves them.
                            var pendingElementPackDataEntryIds = viewDataEntryChanges.Where(dataChange => dataChange.OriginatingElementPackId != null && allPendingChangeIds.Contains(dataChange.OriginatingElementPackId)).Select(dataChange => dataChange.Id);

                            // The loop iterates the list snapshot viewDataEntryChanges, which lets
                            // entries be removed from entityChange inside the loop.
                            foreach (var dataEntryChange in viewDataEntryChanges.Where(dataChange => !pendingElementPackDataEntryIds.Contains(dataChange.Id)))
                            {
                                savedEntityChanges.AddDataEntryChange(dataEntryChange);
                                entityChange.RemoveDataEntryChange(dataEntryChange);
                            }

                            projectModelChangeSet.AddEntityChange(savedEntityChanges);
                            localModelChangeSet.AddEntityChange(savedEntityChanges);
                            // Records the old and new local set Ids for the cleanup of the
                            // authorization entries in the publish map.
                            var viewEntityIdsForModifiedItem = new Tuple<Identifier, Identifier>(localChangeSet.Id, localModelChangeSet.Id);
                            viewEntityIdsForModifiedShadowData.Add(viewEntityIdsForModifiedItem);
                            RemapEntityChangeTargetChangeSetIdentifiers(publishChangeLog, entityChange, localModelChangeSet, localChangeSet);
                        }
                    }
                }
            }

            // The cleanup only runs when at least one entity change was moved.
            if (viewEntityIdsForModifiedShadowData.Any())
            {
                CleanupPublishedChangeLog(viewEntityIdsForModifiedShadowData, publishChangeLog, operatingContext);
            }
        }

        /// <summary>
        /// Counterpart for element packs: moves every data entry a pending pack originated, with no
        /// exclusions, then performs the same repointing as the view step.
        /// </summary>
        private static void CreateEntityChangeShadowAuthorization(List<IEditableComponent> viewElementPackDefinitionsWithPendingChanges, ModelChangeSet localChangeSet, ModelChangeSet projectModelChangeSet, ModelChangeSet localModelChangeSet, PublishChangeLog publishChangeLog, IOperatingContext operatingContext)
        {
            var viewEntityIdsForModifiedShadowData = new List<Tuple<Identifier, Identifier>>();
            foreach (var viewElementPackDefinition in viewElementPackDefinitionsWithPendingChanges)
            {
                var entityChanges = localChangeSet.EntityChanges.Where(change => change.DataEntryChanges.Any(dataChange => dataChange.OriginatingElementPackId == viewElementPackDefinition.Id)).ToList();
                if (entityChanges.IsNotEmpty())
                {
                    foreach (var entityChange in entityChanges)
                    {
                        if (entityChange != null)
                        {
                            var savedEntityChanges = projectModelChangeSet.EntityChanges.FirstOrDefault(change => change.Id == entityChange.Id);
                            if (savedEntityChanges == null)
                            {
                                savedEntityChanges = new EntityChange(entityChange.Id, entityChange.ChangeType);
                            }

                            // ToList takes a snapshot so entries can be removed from entityChange
                            // while looping.
                            foreach (var dataEntryChange in entityChange.DataEntryChanges.Where(dataChange => dataChange.OriginatingElementPackId == viewElementPackDefinition.Id).ToList())
                            {
                                savedEntityChanges.AddDataEntryChange(dataEntryChange);
                                entityChange.RemoveDataEntryChange(dataEntryChange);
                            }

                            projectModelChangeSet.AddEntityChange(savedEntityChanges);
                            localModelChangeSet.AddEntityChange(savedEntityChanges);
                            var viewEntityIdsForModifiedItem = new Tuple<Identifier, Identifier>(localChangeSet.Id, localModelChangeSet.Id);
                            viewEntityIdsForModifiedShadowData.Add(viewEntityIdsForModifiedItem);
                            RemapEntityChangeTargetChangeSetIdentifiers(publishChangeLog, entityChange, localModelChangeSet, localChangeSet);
                        }
                    }
                }
            }

            if (viewEntityIdsForModifiedShadowData.Any())
            {
                CleanupPublishedChangeLog(viewEntityIdsForModifiedShadowData, publishChangeLog, operatingContext);
            }
        }

        /// <summary>
        /// Repoints the publish map entries of the authorization entities from GetRemapCleanupIds
        /// that point at the old local set so they point at the new one. Every pair built in one
        /// shadow call holds the same two Ids, so repeated pairs repeat the same check.
        /// </summary>
        private static void CleanupPublishedChangeLog(List<Tuple<Identifier, Identifier>> viewEntityIdsForModifiedShadowData, PublishChangeLog publishChangeLog, IOperatingContext operatingContext)
        {
            var remap = GetRemapCleanupIds(operatingContext);
            foreach (var viewEntityIdsForModifiedItem in viewEntityIdsForModifiedShadowData)
            {
                foreach (var publishedEntityId in remap)
                {
                    if (publishChangeLog.IsEntityPublished(publishedEntityId) && Equals(publishChangeLog.PublishedEntities[publishedEntityId], viewEntityIdsForModifiedItem.Item1))
                    {
                        publishChangeLog.PublishedEntities[publishedEntityId] = viewEntityIdsForModifiedItem.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the three system authorization entities and returns, for each one, the last
        /// entity in its graph sharing its Name. Missing roots or graphs without such an entity are
        /// skipped, so the list holds zero to three Ids.
        /// </summary>
        private static List<Identifier> GetRemapCleanupIds(IOperatingContext operatingContext)
        {
            var remap = new List<Identifier>();
            remap.Add(SystemIdentifiers.ViewAuthorizationId);
            remap.Add(SystemIdentifiers.ViewElementAuthorizationId);
            remap.Add(SystemIdentifiers.ViewBehaviorAuthorizationId);
            var tempRemap = new List<Identifier>();
            foreach (var remapItem in remap)
            {
                var rootEntity = EntityDefinitionService.Current.FindById(remapItem);
                if (rootEntity != null)
                {
                    var child = EntityDefinitionService.Current.FindEntityGraph(rootEntity, operatingContext).LastOrDefault(currentEntityDefinition => ((INamespaceProvider)currentEntityDefinition).Name == ((INamespaceProvider)rootEntity).Name);
                    if (child != null)
                    {
                        tempRemap.Add(child.Id);
                    }
                }
            }

            return tempRemap;
        }

        /// <summary>
        /// Moves an entity's publish map entry from the old local set to the new one; unpublished
        /// entities and entries pointing at other sets are left as they are.
        /// </summary>
        private static void RemapEntityChangeTargetChangeSetIdentifiers(PublishChangeLog publishChangeLog, EntityChange entityChange, ModelChangeSet localModelChangeSet, ModelChangeSet modelChangeSet)
        {
            if (publishChangeLog.IsEntityPublished(entityChange.Id) && Equals(publishChangeLog.PublishedEntities[entityChange.Id], modelChangeSet.Id))
            {
                publishChangeLog.PublishedEntities[entityChange.Id] = localModelChangeSet.Id;
            }
        }

        /// <summary>
        /// Builds authorization entities for the original and changed view and logs each changed
        /// one against its original counterpart. The changed element pack, when given, is passed to
        /// the authorization builder.
        /// </summary>
        private void RecordChanges(IViewDefinition originalDefinition, IViewDefinition changedDefinition, ModelChangeSet workingChangeSet, IOperatingContext operatingContext, IViewElementPackDefinition changedElementPack = null)
        {
            try
            {
                // Without an original view there are no original authorizations, and the value
                // stays null.
                var originalAuthorizations = originalDefinition != null ? ViewSecurityService.Current.CreateViewAuthentication(null, originalDefinition, null, null, null, operatingContext).ToList() : null;
                var changedAuthorizations = ViewSecurityService.Current.CreateViewAuthentication(originalDefinition, changedDefinition, originalAuthorizations, null, changedElementPack, operatingContext).ToList();

                foreach (var changedAuthorization in changedAuthorizations)
                {
                    var originalAuthorization = originalAuthorizations.IsNotEmpty() ? originalAuthorizations.FirstOrDefault(entity => entity.Id.Equals(changedAuthorization.Id)) : null;
                    // With no counterpart, a clone of the changed authorization with all data
                    // entries removed serves as baseline. Its entries are then recorded as added,
                    // while the entity change type is Update rather than Add, since the baseline
                    // is not null.
                    if (originalAuthorization == null)
                    {
                        originalAuthorization = (IEntityDefinition)((ICloneable)changedAuthorizations.First(entity => entity.Id.Equals(changedAuthorization.Id))).Clone();
                        originalAuthorization.DataEntries.RemoveAll();
                    }

                    LogChange(originalAuthorization, changedAuthorization, workingChangeSet);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating change history for [{0}]", changedDefinition);
                throw;
            }
        }

        /// <summary>
        /// Only the outermost call looks up the implementation library, the local log and its
        /// working change set; nested calls just push another level.
        /// </summary>
        private void BeginModelChange(IOperatingContext operatingContext)
        {
            if (mInitiateUpdateCallStack.Count == 0)
            {
                mInitiateUpdateLibraryDco = ProjectDefinition.Current.ImplementationLibrary.LibraryDco;
                mInitiateUpdateProjectChangeLog = FindByChangeHistoryType(ChangeLogType.Local, operatingContext, mInitiateUpdateLibraryDco);
                mInitiateUpdateWorkingChangeSet = mInitiateUpdateProjectChangeLog.GetWorkingChangeSet(operatingContext, mInitiateUpdateLibraryDco);
            }

            mInitiateUpdateCallStack.Push(mInitiateUpdateProjectChangeLog);
        }

        private void EndModelChange(IOperatingContext operatingContext)
        {
            // Guard.State receives whether the stack is empty before the pop.
            Guard.State(mInitiateUpdateCallStack.Count == 0, "Mismatched end update call");

            mInitiateUpdateCallStack.Pop();

            // Only when the last level closes is the local log pruned and written and the shared
            // state cleared, so the next outermost Begin looks everything up again.
            if (mInitiateUpdateCallStack.Count == 0)
            {
                EnsureIsCheckedOut(mInitiateUpdateProjectChangeLog, operatingContext, mInitiateUpdateLibraryDco);
                Persist(mInitiateUpdateProjectChangeLog);

                mInitiateUpdateLibraryDco = null;
                mInitiateUpdateProjectChangeLog = null;
                mInitiateUpdateWorkingChangeSet = null;
            }
        }

        /// <summary>
        /// Fetches the latest project history, then checks the project log out when it is version
        /// controlled but not available, so later writes can go to it.
        /// </summary>
        private IChangeLog LoadProjectChangeLog(IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            EnsureHasLatestProjectChangeHistory(operatingContext, libraryDco);
            var projectChangeLog = FindByChangeHistoryType(ChangeLogType.Project, operatingContext, libraryDco);
            var versionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, projectChangeLog);
            if (versionControlStatusInfo != null && !versionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Available) && versionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.VersionControlled))
            {
                LibraryDefinitionService.Current.CheckOut(projectChangeLog, ProjectDefinition.Current);
            }

            return projectChangeLog;
        }

        /// <summary>
        /// Prunes change sets of changeLog whose Id is absent from the project log. Each entity
        /// change is first reduced by RemoveUnnecessaryEntityChanges. A non-Delete change left with
        /// no change items is removed, but a Delete change stays even when empty. A change set left
        /// with no change items is removed from the log.
        /// </summary>
        private void EnsureIsCheckedOut(IChangeLog changeLog, IOperatingContext operatingContext, LibraryDco libraryDco)
        {
            var projectChangeLog = FindByChangeHistoryType(ChangeLogType.Project, operatingContext, libraryDco);
            var before = new HashSet<Identifier>(projectChangeLog.OrderedChangeSets.Select(changeSet => changeSet.Id));
            var localChangeSetsNotExistingInProject = changeLog.OrderedChangeSets.Where(localChangeSet => !before.Contains(localChangeSet.Id)).ToList();

            foreach (var localChangeSet in localChangeSetsNotExistingInProject)
            {
                if (localChangeSet != null)
                {
                    if (localChangeSet.EntityChanges.IsNotEmpty())
                    {
                        foreach (var entityChange in localChangeSet.EntityChanges)
                        {
                            ChangeDetectionService.Current.RemoveUnnecessaryEntityChanges(entityChange);

                            if (entityChange.ChangeType != ChangeType.Delete && entityChange.ChangeItems.IsNullOrEmpty())
                            {
                                localChangeSet.RemoveEntityChange(entityChange);
                            }
                        }
                    }

                    if (localChangeSet.ChangeItems.IsNullOrEmpty())
                    {
                        changeLog.RemoveChangeSet(localChangeSet);
                    }
                }
            }
        }

        /// <summary>
        /// The publish log lives in the change tracking folder of the current project and
        /// implementation library, under the file name PublishChangeLog.log.
        /// </summary>
        private string PublishChangeLogPath => Path.Combine(FileSystemPathService.Current.GetChangeTrackingPath(ProjectDefinition.Current.ProjectDco, ProjectDefinition.Current.ImplementationLibrary.LibraryDco), "PublishChangeLog.log");

        #region Publish Changelog XML
        /// <summary>
        /// Requires a ChangeLog root with a ChangeLogId attribute; the log is always given the
        /// current PublishChangeLogPath, not the location the XML was read from.
        /// </summary>
        private PublishChangeLog CreatePublishChangeLogFromXml(XDocument changeHistoryDocument)
        {
            var rootChangeLogElement = changeHistoryDocument.RequiredElement("ChangeLog");
            var publishChangeLog = new PublishChangeLog(Identifier.Parse(rootChangeLogElement.RequiredAttribute("ChangeLogId")), PublishChangeLogPath);

            ReadChangeLogChangeSetsFromXml(rootChangeLogElement, publishChangeLog);

            return publishChangeLog;
        }

        private XDocument GenerateNewPublishChangeLogXDocument(PublishChangeLog publishChangeLog)
        {
            // Root attributes are fixed values; a null or empty log yields just the root element,
            // which is what RetrievePublishChangeLog writes for a new file.
            var changeLogElement = new XElement("ChangeLog", new XAttribute("ChangeLogType", "Publish"), new XAttribute("ChangeLogId", "PublishChangeLog"));

            var changeLogDocument = new XDocument(changeLogElement);

            if (publishChangeLog != null && publishChangeLog.PublishedEntities.IsNotEmpty())
            {
                CreatePublishEntitiesXml(changeLogElement, publishChangeLog);
            }

            return changeLogDocument;
        }

        private void ReadChangeLogChangeSetsFromXml(XElement changeLogElement, PublishChangeLog publishChangeLog)
        {
            // Guard.State receives whether the element's local name differs from "ChangeLog".
            Guard.State(changeLogElement.Name.LocalName != "ChangeLog", "changeLogElement must be a change log element.");
            var changeSetsElement = changeLogElement.Element("PublishedEntities");

            if (changeSetsElement != null)
            {
                foreach (var changeSetItemElement in changeSetsElement.Elements("PublishedEntity"))
                {
                    var id = Identifier.Parse(changeSetItemElement.RequiredAttribute("EntityId"));
                    // Entries without ActualChangeSetId are skipped, so an entity written with a
                    // null change set Id is gone after a reload; a repeated EntityId keeps the
                    // last value read.
                    var actualChangeSetId = changeSetItemElement.OptionalAttribute("ActualChangeSetId");
                    if (actualChangeSetId.IsNotEmpty())
                    {
                        var changesetId = Identifier.Parse(actualChangeSetId);
                        publishChangeLog.PublishedEntities[id] = changesetId;
                    }
                }
            }
        }

        private void CreatePublishEntitiesXml(XElement changeLogElement, PublishChangeLog publishChangeLog)
        {
            // An empty map writes no PublishedEntities element at all, which reads back as an
            // empty map.
            if (publishChangeLog.PublishedEntities.IsNotEmpty())
            {
                var changeSetsElement = new XElement("PublishedEntities");

                foreach (var publishEntity in publishChangeLog.PublishedEntities)
                {
                    var changeSetItemElement = new XElement("PublishedEntity", new XAttribute("EntityId", publishEntity.Key));
                    // A null change set Id leaves the attribute out rather than writing an empty
                    // value.
                    if (publishEntity.Value != null)
                    {
                        changeSetItemElement.Add(new XAttribute("ActualChangeSetId", publishEntity.Value));
                    }

                    changeSetsElement.Add(changeSetItemElement);
                }

                changeLogElement.Add(changeSetsElement);
            }
        }
        #endregion

        #endregion
    }
}
