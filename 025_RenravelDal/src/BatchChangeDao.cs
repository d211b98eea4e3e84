/*
 * Converts batch change data carriers to and from an XML document. The document's BatchChanges
 * root holds one BatchChange element per batch, and each of those holds File children.
 * SerializeBatchChangeData only builds the document in memory and leaves writing it to the caller.
 * LoadBatchChanges reads a config file from disk and hands the parsed document to
 * DeserializeBatchChanges. File paths are stored relative to the project path on save and rejoined
 * with the project path passed at load time, so both calls must use the same root.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Renravel.Dal
{
    /// <summary>
    /// A data access object implementation of <see cref="IBatchChangeDao"/> for loading and saving batch change meta data files.
    /// </summary>
    public class BatchChangeDao : IBatchChangeDao
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XDocument SerializeBatchChangeData(string projectPath, IEnumerable<BatchChangeDco> batchChangeDcos)
        {
            try
            {
                var batchChanges = new XElement("BatchChanges");

                // Batches without any files are dropped entirely, so a batch saved with an empty
                // Files list does not come back on the next load.
                foreach (var batchChangeDco in batchChangeDcos.Where(batch => batch.Files.Any()))
                {
                    var batchChange = new XElement("BatchChange");
                    batchChange.Add(new XAttribute("Type", batchChangeDco.BatchType));
                    batchChange.Add(new XAttribute("Id", batchChangeDco.Id));
                    // ParentId and OwnerId are written only when set, and the loader treats a
                    // missing or empty attribute as unset, so null round-trips as null.
                    if (batchChangeDco.ParentId != null)
                    {
                        batchChange.Add(new XAttribute("ParentId", batchChangeDco.ParentId));
                    }
                    if (batchChangeDco.OwnerModelId != null)
                    {
                        batchChange.Add(new XAttribute("OwnerId", batchChangeDco.OwnerModelId));
                    }
                    // DeserializeBatchChanges requires LibraryId for exactly these two types, so
                    // this condition and the one in the loader must change together.
                    if (batchChangeDco.BatchType == BatchType.View || batchChangeDco.BatchType == BatchType.CategoryIcon)
                    {
                        // Serialize target LibraryId only for View and CategoryIcon batch changes.
                        batchChange.Add(new XAttribute("LibraryId", batchChangeDco.LibraryId));
                    }

                    foreach (var fileDco in batchChangeDco.Files)
                    {
                        var file = new XElement("File");
                        // Only the path relative to projectPath is kept; the loader rebuilds the
                        // absolute path from whatever project path it is given.
                        file.Add(new XAttribute("RelativePath", FileSystemUtil.MakeRelativePath(projectPath, fileDco.FilePath)));
                        file.Add(new XAttribute("ChangeType", fileDco.ChangeType));
                        batchChange.Add(file);
                    }
                    batchChanges.Add(batchChange);
                }

                return new XDocument(batchChanges);
            }
            catch (Exception ex)
            {
                // Logs with context, then rethrows the original exception with its stack trace
                // intact so callers still see the failure.
                ex.LogException("serializing bath change data.");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<BatchChangeDco> LoadBatchChanges(string projectPath, string configPath)
        {
            try
            {
                // A missing config file is not an error: it yields an empty sequence, the same
                // result as a file holding no batches.
                if (File.Exists(configPath))
                {
                    var xDocument = XDocument.Load(configPath);
                    return DeserializeBatchChanges(projectPath, xDocument);
                }
                return Enumerable.Empty<BatchChangeDco>();
            }
            catch (Exception ex)
            {
                ex.LogException("loading bath changes.");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<BatchChangeDco> DeserializeBatchChanges(string projectPath, XDocument xDocument)
        {
            var batchChanges = new List<BatchChangeDco>();
            // A document without a BatchChanges root gives an empty list rather than an exception.
            var xBatchChangesNode = xDocument.Element("BatchChanges");

            if (xBatchChangesNode != null)
            {
                foreach (var xBatchChangeNode in xBatchChangesNode.Elements("BatchChange"))
                {
                    var id = Identifier.Parse(xBatchChangeNode.RequiredAttribute("Id"));
                    var parentId = xBatchChangeNode.OptionalAttribute("ParentId");
                    var ownerModelId = xBatchChangeNode.OptionalAttribute("OwnerId");
                    var batchType = xBatchChangeNode.RequiredAttribute("Type").ToEnum<BatchType>();

                    var batchChangeDco = new BatchChangeDco(id, batchType);
                    if (batchType == BatchType.View || batchType == BatchType.CategoryIcon)
                    {
                        batchChangeDco.LibraryId = Identifier.Parse(xBatchChangeNode.RequiredAttribute("LibraryId"));
                    }
                    // IsNullOrEmpty also skips an attribute that is present with empty text, so
                    // Identifier.Parse only ever receives a non-empty value here.
                    if (!parentId.IsNullOrEmpty())
                    {
                        batchChangeDco.ParentId = Identifier.Parse(parentId);
                    }
                    if (!ownerModelId.IsNullOrEmpty())
                    {
                        batchChangeDco.OwnerModelId = Identifier.Parse(ownerModelId);
                    }

                    foreach (var xFileNode in xBatchChangeNode.Elements("File"))
                    {
                        var relativePath = xFileNode.RequiredAttribute("RelativePath");
                        var changeType = xFileNode.RequiredAttribute("ChangeType").ToEnum<BatchFileChangeType>();
                        var absolutePath = Path.Combine(projectPath, relativePath);

                        batchChangeDco.AddFile(absolutePath, changeType);
                    }

                    batchChanges.Add(batchChangeDco);
                }
            }

            return batchChanges;
        }
    }
}
