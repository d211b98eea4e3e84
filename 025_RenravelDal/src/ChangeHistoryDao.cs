/*
 * Loads change history files as ChangeLog ModelDefinitionDco objects by overriding the base model
 * definition DAO's per-file creation step. A file whose original name lacks the change history
 * extension yields null. A matching file is parsed as XML, and its identifier is taken from the
 * ChangeHistory root.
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
    /// Data access object responsible for loading change history <see cref="ModelDefinitionDco"/>s.
    /// </summary>
    [UsedImplicitly]
    public class ChangeHistoryDao : ModelDefinitionDao, IChangeHistoryDao
    {
        private readonly IFileSystemAccessService _fileSystemAccessService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChangeHistoryDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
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
                // The extension test uses OriginalName, while the content below is read from the
                // path in Name.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.ChangeHistoryFileExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                var content = _fileSystemAccessService.ReadAllText(fileDetailDco.Name);
                var doc = XDocument.Parse(content);
                var element = doc.RequiredElement("ChangeHistory");
                // ChangeHistoryId is preferred; when it is missing, the value of the Id attribute
                // is passed as the fallback.
                var modelId = Identifier.Parse(element.OptionalAttribute("ChangeHistoryId", element.OptionalAttribute("Id")));

                // Name and namespace extension are passed as null; only the identifier and the
                // parsed document are taken from the file.
                return new ModelDefinitionDco(ModelType.ChangeLog, modelId, null, null, projectDco, libraryDco, doc);
            }
            catch (Exception ex)
            {
                // The file name for the log message is fetched through ExceptionLogger.Try, and
                // then the original exception is rethrown with its stack trace.
                var modelPath = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(ex, "creating model definition data carrier object for file [{0}]", modelPath);
                throw;
            }
        }
    }
}
