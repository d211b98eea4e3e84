/*
 * Builds a library's compatibility definition from its view element compatibility file. The XML is
 * parsed as a whole and no attributes are read, so the name is always Compatibilities and there is
 * no namespace extension.
 */
namespace Renravel.Dal
{
    using System;
    using System.Xml.Linq;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    public class ViewElementCompatibilityDao : ModelDefinitionDao, IViewElementCompatibilityDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;

        public ViewElementCompatibilityDao(IFileSystemAccessService fileSystemAccessService, IModelFileSystemDao modelFileSystemDao)
            : base(modelFileSystemDao)
        {
            this.fileSystemAccessService = fileSystemAccessService;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco, ProjectDco projectDco, LibraryDco libraryDco)
        {
            try
            {
                if (fileDetailDco.OriginalName.EndsWith(Settings.ViewElementCompatibilityFileExtension, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    return null;
                }

                var document = XDocument.Parse(this.fileSystemAccessService.ReadAllText(fileDetailDco.Name));
                // The id combines the library id with the fixed text Compatibilities, so every
                // such file in one library gets the same id; library L yields the pair (L,
                // Compatibilities).
                var id = new CompoundIdentifier(libraryDco.Id, new StringIdentifier("Compatibilities"));

                return new ModelDefinitionDco(ModelType.ViewElementCompatibility, id, "Compatibilities", null, projectDco, libraryDco, document);
            }
            catch (Exception ex)
            {
                // Errors are logged with the file path and rethrown unchanged.
                var filePath = ExceptionLogger.Try(() => fileDetailDco.Name);

                ExceptionLogger.LogException(ex, "creating model definition data carrier object for file [{0}]", filePath);
                throw;
            }
        }
    }
}
