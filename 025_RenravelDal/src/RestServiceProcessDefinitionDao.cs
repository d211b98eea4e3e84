/*
 * Turns a REST service process file into a ModelDefinitionDco of type RestServiceProcess. A file
 * whose original name lacks the configured extension yields null. Any other file is read and
 * parsed as XML, and the Name and RestProcessId attributes of its RestProcessDefinition root
 * describe it. No namespace extension is read, so the Dco gets null in that position.
 */
namespace Renravel.Dal
{
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using System;
    using System.Xml.Linq;

    [UsedImplicitly]
    public class RestServiceProcessDefinitionDao : ModelDefinitionDao, IRestServiceProcessDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        #region Constructors and Destructors

        public RestServiceProcessDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        #endregion

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                // Matching is case-insensitive under the current culture and is done on
                // OriginalName, while the text is read from the path in Name.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.RestServiceProcessModelFileExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));

                var rootElement = document.RequiredElement("RestProcessDefinition");
                var name = rootElement.RequiredAttribute("Name");
                var modelId = Identifier.Parse(rootElement.RequiredAttribute("RestProcessId"));

                return new ModelDefinitionDco(ModelType.RestServiceProcess, modelId, name, null, projectDco, libraryDco, document);
            }
            catch (Exception exception)
            {
                // Errors from reading, parsing or Identifier.Parse are logged with the file name
                // and rethrown with their original stack, so the failure still reaches the caller.
                var arguments = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(exception, "creating model definition data carrier object for file [{0}]", arguments);
                throw;
            }
        }
    }
}
