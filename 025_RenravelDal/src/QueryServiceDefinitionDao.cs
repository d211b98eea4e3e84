/*
 * Turns a query service file into a ModelDefinitionDco of type QueryService. A file whose original
 * name lacks the query service extension yields null. Any other file is read as text and parsed as
 * XML, and its QueryServiceDefinition root supplies the query name, an optional namespace
 * extension and the identifier. The parsed document is stored in the Dco as well.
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
    public class QueryServiceDefinitionDao : ModelDefinitionDao, IQueryServiceDefinitionDao
    {
        /// <summary>
        /// Used only to read file contents; the base class receives the model file-system DAO
        /// separately.
        /// </summary>
        private readonly IFileSystemAccessService fileSystemAccessService;

        #region Constructors and Destructors

        public QueryServiceDefinitionDao(IModelFileSystemDao modelFileSystemDao, IFileSystemAccessService fileSystemAccessService)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        #endregion

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                // The extension test runs on OriginalName with a case-insensitive current-culture
                // comparison, while the content is then read from the path in Name.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.QueryServiceFileExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));

                var rootElement = document.RequiredElement("QueryServiceDefinition");
                var queryName = rootElement.RequiredAttribute("QueryName");
                var namespaceExtension = rootElement.OptionalAttribute("NamespaceExtension");
                var modelId = Identifier.Parse(rootElement.RequiredAttribute("QueryServiceId"));

                return new ModelDefinitionDco(ModelType.QueryService, modelId, queryName, namespaceExtension, projectDco, libraryDco, document);
            }
            catch (Exception exception)
            {
                // Any failure in reading, XML parsing or identifier parsing is logged with the
                // file name and then rethrown with its original stack, so callers still see it.
                var arguments = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(exception, "creating model definition data carrier object for file [{0}]", arguments);
                throw;
            }
        }
    }
}
