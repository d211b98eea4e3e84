/*
 * Turns a REST service reference file into a ModelDefinitionDco of type RestServiceReference, with
 * the file extension taken from the injected settings. The RestServiceReference root supplies the
 * name and identifier from its Name and Id attributes, plus an optional NamespaceExtension. A file
 * with another extension yields null.
 */
namespace Renravel.Dal
{
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using System;
    using System.Xml.Linq;

    public class RestServiceReferenceDefinitionDao : ModelDefinitionDao, IRestServiceReferenceDefinitionDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        private readonly ISettings settings;

        #region Constructors and Destructors

        public RestServiceReferenceDefinitionDao(IFileSystemAccessService fileSystemAccessService, ISettings settings, IModelFileSystemDao modelFileSystemDao)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
            this.settings = settings;
        }

        #endregion

        /// <summary>
        /// Unlike the query service and REST process DAOs, this override has no try/catch, so read,
        /// parse and identifier errors propagate without being logged.
        /// </summary>
        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            if (!fileDetailDco.OriginalName.EndsWith(settings.RestServiceReferenceModelFileExtension, StringComparison.CurrentCultureIgnoreCase))
            {
                return null;
            }

            // Content comes from the path in Name, although the extension was checked on
            // OriginalName.
            var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));

            var rootElement = document.RequiredElement("RestServiceReference");
            var name = rootElement.RequiredAttribute("Name");
            var extension = rootElement.OptionalAttribute("NamespaceExtension");
            var modelId = Identifier.Parse(rootElement.RequiredAttribute("Id"));

            return new ModelDefinitionDco(ModelType.RestServiceReference, modelId, name, extension, projectDco, libraryDco, document);
        }
    }
}
