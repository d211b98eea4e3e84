/*
 * Creates model definition carriers for view element files. A file whose original name lacks the
 * view element extension gives null. Otherwise its XML is parsed, and the ViewElementDefinition
 * element supplies the ViewElementName, the optional NamespaceExtension and the ViewElementId. It
 * follows the same read, parse and log-then-rethrow pattern as the other definition DAOs here and
 * differs only in SearchDepth, which it sets to 3 while the others keep the base value.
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
    public class ViewElementDefinitionDao : ModelDefinitionDao, IViewElementDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        public ViewElementDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        protected override int SearchDepth { get; } = 3;

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                if (fileDetailDco.OriginalName.EndsWith(Settings.ViewElementFileExtension, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    return null;
                }

                var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));
                var modelElement = document.RequiredElement("ViewElementDefinition");

                var name = modelElement.RequiredAttribute("ViewElementName");
                var namespaceExtension = modelElement.OptionalAttribute("NamespaceExtension");
                var id = Identifier.Parse(modelElement.RequiredAttribute("ViewElementId"));

                return new ModelDefinitionDco(ModelType.ViewElement, id, name, namespaceExtension, projectDco, libraryDco, document);
            }
            catch (Exception ex)
            {
                // The file path for the message is fetched through ExceptionLogger.Try, and throw;
                // rethrows the original exception with its stack trace.
                var filePath = ExceptionLogger.Try(() => fileDetailDco.Name);

                ExceptionLogger.LogException(ex, "creating model definition data carrier object for file [{0}]", filePath);
                throw;
            }
        }
    }
}
