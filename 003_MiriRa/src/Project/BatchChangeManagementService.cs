/*
 * Keeps track of which files were changed together, as batches, for the loaded project. A stack of
 * open batches lives alongside the list of all known batches, which is saved through a data access
 * object to a configuration path. The Open methods find or create a batch and push it, so its top
 * becomes the current batch. Close pops it, prunes and saves, while Discard pops it and restores
 * the copy taken when it was reopened. File-change events feed the current batch, project-load
 * events reload the list, and GetMergedBatches folds related batches together.
 */
namespace MiriRa.Project
{
    using System;
    using Renravel.Common;
    using System.Collections.Generic;
    using System.Linq;

    using Renravel.Common.Attribute;
    using Renravel.Common.Events;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.Common;
    using MiriRa.Events;
    using MiriRa.Utility;


    [AutoLoadedService]
    public class BatchChangeManagementService : IBatchChangeManagementService
    {
        /// <summary>
        /// Open batches, innermost on top; OpenBatch pushes, and Close and Discard pop, so calls
        /// must nest like brackets.
        /// </summary>
        private readonly Stack<BatchChangeDco> BatchChangeStack;

        /// <summary>
        /// Every batch known for the loaded project, open or not; this is what Save serializes and
        /// what LoadBatchChanges replaces.
        /// </summary>
        private readonly List<BatchChangeDco> batchChanges;

        /// <summary>
        /// Ids of Refactoring batches created by OpenRefactoringBatch; RemoveObsoleteBatches skips
        /// these when it drops batches that hold a single file.
        /// </summary>
        private readonly List<Identifier> refactoringBatchChange;

        private readonly IFileSystemPathDao FsyPath;

        private IBatchChangeDao BatchChangeDao;

        /// <summary>
        /// Copy of an existing batch, taken when OpenBatch reopens it; it is a single field, so
        /// opening another existing batch overwrites the earlier copy.
        /// </summary>
        private BatchChangeDco valueBatchChangeDco;

        /// <summary>
        /// Id of the project last opened or loaded; OnProjectLoaded compares against it to skip
        /// reloading the same project.
        /// </summary>
        private Identifier valueProjectId;

        public static IBatchChangeManagementService Current => ServiceFactory.Current.GetSingleton<IBatchChangeManagementService>();

        public IEnumerable<BatchChangeDco> BatchChanges => this.batchChanges;

        /// <summary>
        /// Null when the stack is empty, so callers such as AddChange(string, ...) become no-ops
        /// when no batch is open.
        /// </summary>
        public BatchChangeDco CurrentBatch => this.BatchChangeStack?.Any() != true ? null : this.BatchChangeStack.Peek();

        private IBatchChangeDao GetBatchChangeDao()
        {
            // Created on first use and cached for later calls.
            return this.BatchChangeDao ?? (this.BatchChangeDao = ServiceFactory.Current.Create<IBatchChangeDao>());
        }

        private string GetBatchChangeConfigPath()
        {
            return this.FsyPath.GetBatchChangeConfigPath(ProjectDefinition.Current.ProjectDco);
        }

        private string GetProjectPath()
        {
            return FileSystemPathService.Current.GetProjectPath(ProjectDefinition.Current.ProjectDco);
        }

        public BatchChangeManagementService(IFileSystemPathDao fileSystemPathDao)
        {
            this.FsyPath = fileSystemPathDao;
            this.batchChanges = new List<BatchChangeDco>();
            this.refactoringBatchChange = new List<Identifier>();
            this.BatchChangeStack = new Stack<BatchChangeDco>();

            // Subscribing here means file and project events reach the service as soon as it is
            // constructed, before any batch is opened.
            CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.SubscribeUsing(this.OnProjectLoaded);
            CompositeEventBase<FileChangedEvent, FileChangedEventData>.SubscribeUsing(this.OnFileChanged);
        }

        /// <summary>
        /// Does nothing when no batch is open. Otherwise the edited batch leaves the list; if the
        /// saved copy has the same id, the copy goes back in its place. A batch that OpenBatch
        /// newly created has no matching copy and is simply dropped. Nothing is saved here.
        /// </summary>
        public void Discard()
        {
            try
            {
                if (this.CurrentBatch != null)
                {
                    this.batchChanges.Remove(this.CurrentBatch);
                    if (this.valueBatchChangeDco != null && this.valueBatchChangeDco.Id == this.CurrentBatch.Id)
                    {
                        this.batchChanges.Add(this.valueBatchChangeDco);
                        this.valueBatchChangeDco = null;
                    }

                    this.BatchChangeStack.Pop();
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged with context and rethrown unchanged; every public method below
                // follows the same pattern.
                ExceptionLogger.LogException(e, "discarding batch");
                throw;
            }
        }

        public void OpenProjectBatch(IProjectDefinition projectDefinition)
        {
            try
            {
                // Only one Project batch is looked up; the first match is reused, so reopening the
                // project batch continues the same batch.
                var valueBatchChange = this.batchChanges.FirstOrDefault(change => change.BatchType == BatchType.Project) ??
                                   new BatchChangeDco(BatchType.Project);
                this.OpenBatch(valueBatchChange, projectDefinition.Id);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "opening batch");
                throw;
            }
        }

        public void OpenLibraryBatch(LibraryDco libraryDco, Identifier projectId)
        {
            try
            {
                // Reuse is keyed on library id; a new library batch opened while another batch is
                // open records that batch as its parent, which MergeChildBatches later uses.
                var valueBatchChangeDco = this.batchChanges.FirstOrDefault(batch => batch.BatchType == BatchType.Library && batch.LibraryId == libraryDco.Id);
                if (valueBatchChangeDco == null)
                {
                    valueBatchChangeDco = new BatchChangeDco(BatchType.Library) { LibraryId = libraryDco.Id };
                    if (this.CurrentBatch != null)
                    {
                        valueBatchChangeDco.ParentId = this.CurrentBatch.Id;
                    }
                }

                this.OpenBatch(valueBatchChangeDco, projectId);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "opening batch");
                throw;
            }
        }

        public void OpenLibraryDependenciesBatch(LibraryDco libraryDco, Identifier projectId)
        {
            try
            {
                // The lookup matches only Library-type batches. If the library already has one, it
                // is reused; otherwise a new Dependency batch is created, with the open batch as
                // parent when there is one.
                var valueBatchChangeDco = this.batchChanges.FirstOrDefault(batch => batch.BatchType == BatchType.Library && batch.LibraryId == libraryDco.Id);
                if (valueBatchChangeDco == null)
                {
                    valueBatchChangeDco = new BatchChangeDco(BatchType.Dependency) { LibraryId = libraryDco.Id };
                    if (this.CurrentBatch != null)
                    {
                        valueBatchChangeDco.ParentId = this.CurrentBatch.Id;
                    }
                }

                this.OpenBatch(valueBatchChangeDco, projectId);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "opening batch");
                throw;
            }
        }

        public void OpenNewProcessOwnerBatch(IModelDefinition ownerModel,  Identifier projectId)
        {
            try
            {
                Guard.NullArgument(ownerModel);
                // One ProcessOwner batch per owner model; unlike library batches, no parent is
                // recorded.
                var valueBatchChangeDco = this.batchChanges
                    .FirstOrDefault(batch => batch.BatchType == BatchType.ProcessOwner && batch.OwnerModelId == ownerModel.Id);

                if (valueBatchChangeDco == null)
                {
                    valueBatchChangeDco = new BatchChangeDco(BatchType.ProcessOwner) { OwnerModelId = ownerModel.Id };
                }

                this.OpenBatch(valueBatchChangeDco, projectId);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "opening batch");
                throw;
            }
        }

        public void OpenRefactoringBatch(IModelDefinition ownerModel, Identifier projectId)
        {
            try
            {
                // An existing ProcessOwner batch for this owner is reused. Only when none exists
                // is a Refactoring batch created, and its id is remembered so pruning keeps it
                // even with one file.
                var valueBatchChangeDco = this.batchChanges.FirstOrDefault(batch => batch.BatchType == BatchType.ProcessOwner && batch.OwnerModelId == ownerModel.Id);

                if (valueBatchChangeDco == null)
                {
                    valueBatchChangeDco = new BatchChangeDco(BatchType.Refactoring)
                    {
                        OwnerModelId = ownerModel.Id
                    };
                    this.refactoringBatchChange.Add(valueBatchChangeDco.Id);
                }

                this.OpenBatch(valueBatchChangeDco, projectId);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "opening batch");
                throw;
            }
        }

        public void AddChange(string filePath, BatchFileChangeType changeType)
        {
            try
            {
                // Silently ignored when no batch is open.
                this.CurrentBatch?.AddFile(filePath, changeType);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "adding {0} to batch", filePath);
                throw;
            }
        }

        public void AddChange(Identifier batchChangeId, string filePath, BatchFileChangeType changeType, bool saveBatch)
        {
            try
            {
                // Targets a batch by id, whether or not it is open or on the stack.
                var batch = this.batchChanges.FirstOrDefault(currentBatch => currentBatch.Id == batchChangeId);
                Guard.Null(batch);
                batch.AddFile(filePath, changeType);
                if (saveBatch)
                {
                    this.Save();
                }
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "adding {0} to batch", filePath);
                throw;
            }
        }

        public void AddChange(Identifier batchChangeId, string filePath, BatchFileChangeType changeType)
        {
            try
            {
                // Same as the four-argument overload without saving; the change is persisted by
                // the next Save.
                this.AddChange(batchChangeId, filePath, changeType, false);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "adding {0} to batch", filePath);
                throw;
            }
        }

        public void Close()
        {
            try
            {
                // The closed event carries the id of the top batch before it is popped; on an
                // empty stack Peek throws InvalidOperationException, which is logged and rethrown.
                // Pruning runs after the pop, so it protects the next open batch instead.
                CompositeEventBase<BatchClosedEvent, BatchClosedEventData>.PublishEvent(new BatchClosedEventData(this.BatchChangeStack.Peek().Id));
                this.BatchChangeStack.Pop();
                this.RemoveObsoleteBatches();
                this.Save();
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "closing batch");
                throw;
            }
        }

        /// <summary>
        /// Example: a project batch with files {a} and library batches with {b} and {c} give one
        /// Merge batch {a, b, c}. Dependency batches are then left out. Without libraries, the
        /// project batch is kept as-is, and libraries and dependencies are merged per root batch.
        /// </summary>
        public IEnumerable<BatchChangeDco> GetMergedBatches()
        {
            try
            {
                var mergedBatches = new List<BatchChangeDco>();

                var projectBatch = this.batchChanges.FirstOrDefault(batch => batch.BatchType == BatchType.Project);
                var libraryBatches = this.batchChanges.Where(batch => batch.BatchType == BatchType.Library).ToList();
                var dependencyBatches = this.batchChanges.Where(batch => batch.BatchType == BatchType.Dependency).ToList();

                if (!this.MergeProjectBatch(projectBatch, libraryBatches, mergedBatches))
                {
                    this.MergeChildBatches(libraryBatches, mergedBatches);
                    this.MergeChildBatches(dependencyBatches, mergedBatches);
                }

                // Any batch of a type not listed here, such as ProcessOwner or Refactoring, is
                // kept only when it holds more than one file.
                var remainingBatches = this.batchChanges.Where(batch =>
                    batch.BatchType != BatchType.Library &&
                    batch.BatchType != BatchType.Project &&
                    batch.BatchType != BatchType.Other &&
                    batch.BatchType != BatchType.Dependency &&
                    batch.BatchType != BatchType.Merge &&
                    batch.Files.Count() > 1);

                mergedBatches.AddRange(remainingBatches);
                return mergedBatches;
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "getting merged batches");
                throw;
            }
        }

        private void Save()
        {
            // Serializes the whole list relative to the project path and writes the result to the
            // batch configuration path.
            this.GetBatchChangeDao().SerializeBatchChangeData(this.GetProjectPath(), this.batchChanges).Save(this.GetBatchChangeConfigPath());
        }

        /// <summary>
        /// Roots are batches with no parent. Children are found one level deep within the same
        /// list, so a child whose parent is not in it is not returned. Example: root {x, y} with
        /// child {y, z} becomes an Other batch {x, y, z} keeping the root's library id; Union drops
        /// repeats under the default equality of the file entries.
        /// </summary>
        private void MergeChildBatches(List<BatchChangeDco> batches, List<BatchChangeDco> mergedBatches)
        {
            foreach (var child in batches.Where(batch => batch.ParentId == null))
            {
                var childId = child.Id;

                var childBatches = batches.Where(batch => batch.ParentId == childId).ToList();
                if (childBatches.Any())
                {
                    var files = child.Files.Union(childBatches.SelectMany(batch => batch.Files));
                    mergedBatches.Add(new BatchChangeDco(BatchType.Other, files) { LibraryId = child.LibraryId });
                }
                else
                {
                    mergedBatches.Add(child);
                }
            }
        }

        /// <summary>
        /// Returns true only when the project and library batches were folded into one Merge batch,
        /// telling the caller to skip per-library merging.
        /// </summary>
        private bool MergeProjectBatch(BatchChangeDco projectBatch, List<BatchChangeDco> libraryBatches, List<BatchChangeDco> mergedBatches)
        {
            if (projectBatch != null)
            {
                if (libraryBatches.Any())
                {
                    var unionBatch = projectBatch.Files.Union(libraryBatches.SelectMany(batch => batch.Files));
                    var otherBatch = new BatchChangeDco(BatchType.Merge, unionBatch);
                    mergedBatches.Add(otherBatch);
                    return true;
                }

                mergedBatches.Add(projectBatch);
            }

            return false;
        }

        private void OpenBatch(BatchChangeDco modelBatchDco, Identifier projectId)
        {
            // Pushing first makes CurrentBatch refer to the batch being opened for the checks
            // below.
            this.BatchChangeStack.Push(modelBatchDco);
            this.valueProjectId = projectId;
            if (this.batchChanges.Contains(modelBatchDco))
            {
                // Reopening an existing batch snapshots it so Discard can undo the changes; a new
                // batch is instead added to the list, which is also how Discard knows to drop it.
                this.valueBatchChangeDco = (BatchChangeDco)this.CurrentBatch.Clone();
            }
            else
            {
                this.batchChanges.Add(this.CurrentBatch);
            }
        }

        private void RemoveFileFromBatches(string filePath)
        {
            // Removes the path from every batch, open or not.
            foreach (BatchChangeDco batch in this.batchChanges)
            {
                if (batch.Contains(filePath))
                {
                    batch.RemoveFile(filePath);
                }
            }
        }

        private void OnFileChanged(FileChangedEventData obj)
        {
            // Created, Deleted and Changed only update the in-memory current batch and do not
            // save; Renamed saves immediately. Other change types are ignored.
            switch (obj.FileChangeType)
            {
                case FileChangeType.Created:
                    this.AddChange(obj.FilePath, BatchFileChangeType.Add);
                    break;
                case FileChangeType.Deleted:
                    this.AddChange(obj.FilePath, BatchFileChangeType.Delete);
                    break;
                case FileChangeType.Changed:
                    this.AddChange(obj.FilePath, BatchFileChangeType.Edit);
                    // An edited file stays only in the current batch; when no batch is open,
                    // IsNotCurrentBatch is true for all, so the path leaves every batch.
                    foreach (var batch in this.batchChanges.Where(this.IsNotCurrentBatch))
                    {
                        batch.RemoveFile(obj.FilePath);
                    }

                    break;
                case FileChangeType.Renamed:
                    // The path carried by the event is removed everywhere, and batches left empty
                    // are then pruned.
                    this.RemoveFileFromBatches(obj.FilePath);
                    this.RemoveObsoleteBatches();
                    this.Save();
                    break;
            }
        }

        private void OnProjectLoaded(ProjectLoadedEventData obj)
        {
            // Failed loads, implicit loads and reloads of the same project leave the batches
            // untouched.
            if (obj.Status == ProjectOpenedStatus.Success &&
                obj.ProjectDefinition.Id != this.valueProjectId && !obj.IsImplicit)
            {
                this.valueProjectId = obj.ProjectDefinition.Id;
                this.LoadBatchChanges();
            }
        }

        private void LoadBatchChanges()
        {
            // Cleared first so batches of the previously loaded project do not remain alongside
            // the new ones.
            this.batchChanges.Clear();
            this.batchChanges.AddRange(this.GetBatchChangeDao().LoadBatchChanges(this.GetProjectPath(), this.GetBatchChangeConfigPath()));
        }

        private void RemoveObsoleteBatches()
        {
            // The open batch is excluded so it is never pruned. With no open batch this is the
            // live list itself, so the second query below sees it after the empty batches are
            // gone.
            var batchChanges = this.CurrentBatch == null ? this.batchChanges : this.batchChanges.Except(new List<BatchChangeDco> { this.CurrentBatch }).ToList();

            // Materialized before removal so the closed events below still have the batches to
            // report.
            var emptyBatches = batchChanges
                .Where(batch => !batch.Files.Any())
                .ToList();

            this.batchChanges.RemoveWhere(batch => emptyBatches.Contains(batch));

            foreach (var batch in emptyBatches)
            {
                CompositeEventBase<BatchClosedEvent, BatchClosedEventData>.PublishEvent(new BatchClosedEventData(batch.Id));
            }

            // ProcessOwner or Refactoring batches holding exactly one file are dropped unless
            // their id was recorded by OpenRefactoringBatch; each dropped batch publishes a closed
            // event.
            var batchesToRemove = batchChanges
                .Where(batch =>
                    (batch.BatchType == BatchType.ProcessOwner || batch.BatchType == BatchType.Refactoring) && !this.refactoringBatchChange.Contains(batch.Id) && batch.Files.Count() == 1)
                .ToList();

            this.batchChanges.RemoveWhere(batch => batchesToRemove.Contains(batch));
            foreach (var batch in batchesToRemove)
            {
                CompositeEventBase<BatchClosedEvent, BatchClosedEventData>.PublishEvent(new BatchClosedEventData(batch.Id));
            }
        }

        private bool IsNotCurrentBatch(BatchChangeDco obj)
        {
            // Matches by id, not reference, so a copy restored by Discard still counts as the
            // current batch.
            return this.CurrentBatch == null || obj.Id != this.CurrentBatch.Id;
        }
    }
}
