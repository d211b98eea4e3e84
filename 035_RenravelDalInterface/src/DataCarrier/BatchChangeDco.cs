/*
 * Holds one batch of file changes under an identifier supplied by the IdentifierProvider base,
 * with library, owner model, parent and batch type stored as plain settable values. The file list
 * starts empty or as a copy of a caller's sequence, and after construction it changes only through
 * AddFile and RemoveFile. AddFile merges a new change with any entry already recorded for the same
 * path, so a path that is added and then deleted leaves no trace. Every lookup matches paths with
 * ordinal, case-sensitive string equality. Each public method logs any exception with its
 * arguments and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace Renravel.Dal.Interface.DataCarrier
{
    public partial class BatchChangeDco : IdentifierProvider, ICloneable
    {
        /// <summary>
        /// Readonly but assigned twice in the file-taking constructors: the chained constructor
        /// first creates an empty list, then the body replaces it with a copy of the caller's
        /// files.
        /// </summary>
        private readonly List<BatchFileDco> files;
        private Identifier libraryId;
        private Identifier ownerModelId;
        private BatchType batchType;
        private Identifier parentId;

        /// <summary>
        /// Exposes the live list as IEnumerable, so callers can read it but must go through AddFile
        /// or RemoveFile to change it.
        /// </summary>
        public IEnumerable<BatchFileDco> Files => this.files;

        public Identifier LibraryId
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.libraryId; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.libraryId = value; }
        }

        public Identifier OwnerModelId
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.ownerModelId; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.ownerModelId = value; }
        }

        public BatchType BatchType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.batchType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.batchType = value; }
        }

        public Identifier ParentId
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.parentId; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.parentId = value; }
        }

        /// <summary>
        /// Gives the batch a fresh GUID identifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatchChangeDco(BatchType batchType)
            : this(GuidIdentifier.NewGuid, batchType)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatchChangeDco(Identifier batchId, BatchType batchType)
            : base(batchId)
        {
            this.BatchType = batchType;
            this.files = new List<BatchFileDco>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatchChangeDco(BatchType batchType, IEnumerable<BatchFileDco> files)
            : this(batchType)
        {
            // Copies the sequence as given, so duplicate paths in it are kept and are not merged
            // as AddFile would merge them.
            this.files = new List<BatchFileDco>(files);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatchChangeDco(Identifier batchId, BatchType batchType, IEnumerable<BatchFileDco> files)
            : this(batchId, batchType)
        {
            this.files = new List<BatchFileDco>(files);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            // The constructor copies Files into a new list, so adding or removing files on the
            // clone leaves this batch's list as it was.
            return new BatchChangeDco(this.Id, this.BatchType, this.Files)
            {
                ParentId = this.ParentId, LibraryId = this.LibraryId, OwnerModelId = this.OwnerModelId
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFile(string filePath, BatchFileChangeType changeType)
        {
            try
            {
                // At most one entry per path can come from AddFile, so the first match is the only
                // one it has made.
                var existingFile = this.files.FirstOrDefault(file => file.FilePath == filePath);
                if (existingFile == null)
                {
                    this.files.Add(new BatchFileDco(filePath, changeType));
                    return;
                }

                // Example: "a" recorded as Add, then AddFile("a", Delete) removes the entry,
                // because a file created and deleted within one batch has no net change.
                if (existingFile.ChangeType == BatchFileChangeType.Add && changeType == BatchFileChangeType.Delete)
                {
                    this.files.Remove(existingFile);
                    return;
                }

                // An edited file that is then deleted becomes a single Delete entry. Any other
                // pairing, such as Add followed by Edit, falls through and keeps the first
                // recorded change type.
                if (existingFile.ChangeType == BatchFileChangeType.Edit && changeType == BatchFileChangeType.Delete)
                {
                    existingFile.ChangeType = changeType;
                    return;
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding {0} ({1}) to batch", filePath, changeType);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveFile(string filePath)
        {
            try
            {
                // Removes only the first entry with this path; an unknown path is a silent no-op.
                var existingFile = this.files.FirstOrDefault(file => file.FilePath == filePath);
                if (existingFile != null)
                {
                    this.files.Remove(existingFile);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding {0} to batch", filePath);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(string filePath)
        {
            try
            {
                return this.files.Any(file => file.FilePath == filePath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether {0} exists in the current batch", filePath);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(string filePath, params BatchFileChangeType[] changeTypes)
        {
            try
            {
                // With no change types passed, changeTypes is empty and this returns false for any
                // path.
                return this.files.Any(file => file.FilePath == filePath && changeTypes.Contains(file.ChangeType));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether {0} exists in the current batch", filePath);
                throw;
            }
        }
    }
}
