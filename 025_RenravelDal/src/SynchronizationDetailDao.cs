/*
 * Converts the synchronization log between a SynchronizedFileCollection and XML. The XML is a
 * SynchronizedFiles root that holds the last sync time and the non-model flag, with one File
 * element per file. Serializing returns the XDocument and does not write it anywhere; loading
 * reads the document from a path. Both methods log any exception and then rethrow it.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Renravel.Dal
{
    /// <summary>
    /// A data access object implementation of <see cref="ISynchronizationDetailDao"/> for loading and saving the synchronization log.
    /// </summary>
    public class SynchronizationDetailDao : ISynchronizationDetailDao
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XDocument SerializeSynchronizationData(SynchronizedFileCollection synchronizedFileCollection)
        {
            try
            {
                // The timestamp uses the round-trip "o" format, which the loader parses with
                // RoundtripKind. This keeps the DateTime kind and full precision.
                var synchronizedFiles = new XElement("SynchronizedFiles",
                    new XAttribute("LastSyncTimeStamp", synchronizedFileCollection.LastSyncTimeStamp.ToString("o")),
                    new XAttribute("NonModelsAffected", synchronizedFileCollection.NonModelsAffected));

                foreach (var file in synchronizedFileCollection)
                {
                    // Null strings are written as empty attributes, so after loading they come
                    // back as empty strings, not null. ModelType is written as the enum member
                    // name, which the loader parses back.
                    synchronizedFiles.Add(new XElement("File",
                        new XAttribute("Id", file.Id),
                        new XAttribute("FilePath", file.FilePath ?? string.Empty),
                        new XAttribute("ChangeType", file.ChangeTypeDescription ?? string.Empty),
                        new XAttribute("ModelType", file.ModelType),
                        new XAttribute("Location", file.Location ?? string.Empty),
                        new XAttribute("ComponentType", file.ComponentTypeDescription ?? string.Empty),
                        new XAttribute("Name", file.Name ?? string.Empty)));
                }

                return new XDocument(synchronizedFiles);
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the exception after logging, keeping its original stack
                // trace.
                ex.LogException("serializing synchronization data.");
                throw;
            }
        }

        /// <summary>
        /// A missing log (no synchronization yet) yields null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SynchronizedFileCollection LoadSynchronizationData(string logFilePath)
        {
            try
            {
                if (!File.Exists(logFilePath))
                {
                    return null;
                }

                // An empty or malformed file throws here. A missing root attribute also throws:
                // the string cast gives null, DateTime.Parse rejects it, and the bool cast throws
                // on a missing attribute. Each of these goes to the catch.
                var synchronizedFiles = XDocument.Load(logFilePath).Root;
                var synchronizedFileCollection = new SynchronizedFileCollection(
                    DateTime.Parse((string)synchronizedFiles.Attribute("LastSyncTimeStamp"), null, System.Globalization.DateTimeStyles.RoundtripKind),
                    (bool)synchronizedFiles.Attribute("NonModelsAffected"));

                foreach (var file in synchronizedFiles.Elements("File"))
                {
                    // An unknown ModelType name makes Enum.Parse throw, and the whole load fails.
                    synchronizedFileCollection.Add(new SynchronizedFileDco
                    {
                        Id = Identifier.Parse((string)file.Attribute("Id")),
                        FilePath = (string)file.Attribute("FilePath"),
                        ChangeTypeDescription = (string)file.Attribute("ChangeType"),
                        ModelType = (ModelType)Enum.Parse(typeof(ModelType), (string)file.Attribute("ModelType")),
                        Location = (string)file.Attribute("Location"),
                        ComponentTypeDescription = (string)file.Attribute("ComponentType"),
                        Name = (string)file.Attribute("Name")
                    });
                }

                return synchronizedFileCollection;
            }
            catch (Exception ex)
            {
                // Load failures are logged and rethrown; only a missing file yields null.
                ex.LogException("loading synchronization data.");
                throw;
            }
        }
    }
}
