/*
 * Loads data transfer definition files as DataTransfer ModelDefinitionDco objects, acting as the
 * base model definition DAO's per-file creation step. A file is accepted only when its original
 * name ends with the data transfer extension, compared case-insensitively; any other file yields
 * null. Accepted files are read as text and parsed as XML. The name, optional namespace extension
 * and identifier come from the DataTransferDefinition root, and the parsed document is kept on the
 * result.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Renravel.Dal
{
    /// <summary>
    /// Data access object responsible for loading data transfer <see cref="ModelDefinitionDco"/>s.
    /// </summary>
    [UsedImplicitly]
    public class DataTransferDefinitionDao : ModelDefinitionDao, IDataTransferDefinitionDao
    {
        private readonly IFileSystemAccessService _fileSystemAccessService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTransferDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
            : base(modelFileSystemDao)
        {
            _fileSystemAccessService = fileSystemAccessService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco,
            LibraryDco libraryDco)
        {
            try
            {
                // The extension is checked on OriginalName, while the content is read from the
                // path in Name below.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.DataTransferFileExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                var content = _fileSystemAccessService.ReadAllText(fileDetailDco.Name);
                var doc = XDocument.Parse(content);
                var element = doc.RequiredElement("DataTransferDefinition");
                var modelName = element.RequiredAttribute("Name");
                var modelNamespaceExtension = element.OptionalAttribute("NamespaceExtension");
                // Unlike change history files there is no fallback attribute: the identifier must
                // be in DataTransferId.
                var modelId = Identifier.Parse(element.RequiredAttribute("DataTransferId"));

                return new ModelDefinitionDco(ModelType.DataTransfer, modelId, modelName, modelNamespaceExtension, projectDco, libraryDco, doc);
            }
            catch (Exception ex)
            {
                // Logs the failure together with the file path, then rethrows the original
                // exception unchanged.
                var modelPath = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(ex, "creating model definition data carrier object for file [{0}]", modelPath);
                throw;
            }
        }
    }
}
