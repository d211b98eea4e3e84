/*
 * Creates model definition carriers for view element pack files. A file whose original name lacks
 * the pack extension gives null. Any other file is parsed, and its ViewElementPackDefinition
 * element supplies the id and, optionally, the name and namespace extension. Read and parse errors
 * are logged with the file path and rethrown.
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
    public class ViewElementPackDefinitionDao : ModelDefinitionDao, IViewElementPackDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        public ViewElementPackDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                // Matching uses OriginalName and ignores case, so a name ending in the pack
                // extension written in upper case still qualifies; the content is read from Name.
                if (fileDetailDco.OriginalName.EndsWith(Settings.ViewElementPackModelFileExtension, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    return null;
                }

                var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));
                var modelElement = document.RequiredElement("ViewElementPackDefinition");

                // Unlike in the other definition DAOs, the pack name is optional, so the carrier
                // gets whatever OptionalAttribute returns for a missing ElementPackName, while the
                // id stays required.
                var name = modelElement.OptionalAttribute("ElementPackName");
                var namespaceExtension = modelElement.OptionalAttribute("NamespaceExtension");
                var id = Identifier.Parse(modelElement.RequiredAttribute("ElementPackId"));

                return new ModelDefinitionDco(ModelType.ViewElementPack, id, name, namespaceExtension, projectDco, libraryDco, document);
            }
            catch (Exception ex)
            {
                var filePath = ExceptionLogger.Try(() => fileDetailDco.Name);

                ExceptionLogger.LogException(ex, "creating model definition data carrier object for file [{0}]", filePath);
                throw;
            }
        }
    }
}
