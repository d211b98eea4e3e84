/*
 * Turns a view model file into a model definition carrier for the ModelDefinitionDao base. A file
 * whose original name lacks the view extension gives null. Any other file is read and parsed as
 * XML, and its ViewDefinition element supplies the ViewName, the optional NamespaceExtension and
 * the ViewId.
 */
namespace Renravel.Dal
{
    using System;
    using System.Xml.Linq;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    [UsedImplicitly]
    public class ViewDefinitionDao : ModelDefinitionDao, IViewDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        public ViewDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                // The extension is checked on OriginalName, ignoring case, while the content is
                // read from Name.
                if (fileDetailDco.OriginalName.EndsWith(Settings.ViewModelFileExtension, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    return null;
                }

                var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));
                var modelElement = document.RequiredElement("ViewDefinition");

                var name = modelElement.RequiredAttribute("ViewName");
                var namespaceExtension = modelElement.OptionalAttribute("NamespaceExtension");
                var id = Identifier.Parse(modelElement.RequiredAttribute("ViewId"));

                return new ModelDefinitionDco(ModelType.View, id, name, namespaceExtension, projectDco, libraryDco, document);
            }
            catch (Exception ex)
            {
                // Any failure, whether in reading, parsing or the attribute lookups, is logged
                // with the file path and rethrown with throw; which keeps the original stack
                // trace.
                var filePath = ExceptionLogger.Try(() => fileDetailDco.Name);

                ExceptionLogger.LogException(ex, "creating model definition data carrier object for file [{0}]", filePath);
                throw;
            }
        }
    }
}
