/*
 * Turns a locale file into a model definition. Files whose original name lacks the configured
 * locale extension yield null; the rest are read as XML whose root must carry a Language
 * attribute. The language becomes the definition's name and, combined with the library id, its
 * compound identifier. Failures are logged with the file name and rethrown to the base class
 * loader, which logs them again and skips the file.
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
    public class LocaleDefinitionDao : ModelDefinitionDao, ILocaleDefinitionDao
    {
        private readonly IFileSystemAccessService _fileSystemAccessService;

        /// <summary>
        /// Passed to FindModels as the maximum folder depth when searching for locale files.
        /// </summary>
        protected override int SearchDepth => 3;

        public LocaleDefinitionDao(IFileSystemAccessService fileSystemAccessService,
                                   IModelFileSystemDao modelFileSystemDao)
            : base(modelFileSystemDao)
        {
            _fileSystemAccessService = fileSystemAccessService;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco,
                                                                       ProjectDco projectDco,
                                                                       LibraryDco libraryDco)
        {
            try
            {
                // Returning null here makes the base loader skip the file without error. The check
                // uses OriginalName, while the content is read from Name.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.LocaleFileExtension,
                                                         StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                var localeDefinitionXDocument = XDocument.Parse(_fileSystemAccessService.ReadAllText(fileDetailDco.Name));

                // The Language value is used twice below: as the second part of the identifier
                // after the library id, and as the definition's name.
                var language = localeDefinitionXDocument.Root.RequiredAttribute("Language");

                return new ModelDefinitionDco(ModelType.Locale,
                                              new CompoundIdentifier(new Identifier[] { libraryDco.Id, new StringIdentifier(language) }),
                                              language,
                                              null,
                                              projectDco,
                                              libraryDco,
                                              localeDefinitionXDocument);
            }
            catch (Exception exception)
            {
                var localeFileName = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(exception,
                                             "creating model definition data carrier object for file [{0}]",
                                             localeFileName);

                throw;
            }
        }
    }
}
