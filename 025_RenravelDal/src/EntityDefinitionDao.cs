/*
 * Builds the model definition record for an entity model file. Files without the entity extension
 * are skipped. For the rest, the file text is read through the injected file system access
 * service, parsed as XML, and the identifier, name and namespace extension are taken from its
 * EntityDefinition root element. Any failure while parsing or reading attributes is logged with
 * the file name and rethrown unchanged.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    [UsedImplicitly]
    public class EntityDefinitionDao : ModelDefinitionDao, IEntityDefinitionDao
    {
        private readonly IFileSystemAccessService m_FileSystemAccessService;

        /// <summary>
        /// The model file system DAO goes to the base class; the access service is kept here only
        /// to read file contents.
        /// </summary>
        public EntityDefinitionDao(
            IModelFileSystemDao modelFileSystemDao,
            IFileSystemAccessService fileSystemAccessService) : base(modelFileSystemDao)
        {
            m_FileSystemAccessService = fileSystemAccessService;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco(
            FileDetailDco fileDetailDco,
            ProjectDco projectDco,
            LibraryDco libraryDco)
        {
            try
            {
                // The extension test uses OriginalName while the content is read from Name. Null,
                // not an exception, tells the caller the file is not an entity model. Case is
                // ignored, so upper- and lower-case extensions both match.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.EntityModelFileExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                XDocument xDocument = XDocument.Parse(m_FileSystemAccessService.ReadAllText(fileDetailDco.Name));
                XElement entityDefinitionElement = xDocument.RequiredElement("EntityDefinition");
                string namespaceExtension = entityDefinitionElement.OptionalAttribute("NamespaceExtension");
                // EntityId is required; a missing attribute or an unparsable value throws into the
                // catch below.
                Identifier entityId = Identifier.Parse(entityDefinitionElement.RequiredAttribute("EntityId"));
                // With MergedFrom present, the required LastKnownName supplies the name. Otherwise
                // EntityName is optional, so the resulting name may be null.
                string entityName = entityDefinitionElement.Attribute("MergedFrom") == null
                    ? entityDefinitionElement.OptionalAttribute("EntityName")
                    : entityDefinitionElement.RequiredAttribute("LastKnownName");

                return new ModelDefinitionDco(
                    ModelType.Entity,
                    entityId,
                    entityName,
                    namespaceExtension,
                    projectDco,
                    libraryDco,
                    xDocument);
            }
            catch (Exception exception)
            {
                string arg = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(exception, "creating model definition data carrier object for file [{0}]", arg);
                // A bare throw keeps the original stack trace, so callers see the parse error
                // itself after it has been logged.
                throw;
            }
        }
    }
}
