/*
 * Discovers themes and theme resource files for a project's libraries, classifies each file as
 * image, stylesheet or other by its extension, writes resource content, and maps file details
 * lying under a library's theme base path to resource carriers. Paths come from the path DAO, and
 * every disk check, listing and write goes through the file system service. A theme name is the
 * name of a folder found under a library's theme base path. CreateResourceDcoFromFileName is where
 * every file name becomes a ThemeResourceDco.
 */
namespace Renravel.Dal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    [UsedImplicitly]
    public class ThemeResourceDao : IThemeResourceDao
    {
        /// <summary>
        /// Entries are lowercase and have no leading dot, so they match the trimmed, lowercased
        /// extension that CreateResourceDcoFromFileName looks up in these case-sensitive sets.
        /// </summary>
        private readonly HashSet<string> imageExtensions;
        private readonly HashSet<string> stylesheetExtensions;

        private IFileSystemPathDao FileSystemPathDao { get; set; }

        private IFileSystemAccessService FileSystemAccessService { get; set; }

        public ThemeResourceDao(IFileSystemPathDao fileSystemPathDao, IFileSystemAccessService fileSystemAccessService)
        {
            this.FileSystemPathDao = fileSystemPathDao;
            this.FileSystemAccessService = fileSystemAccessService;
            this.stylesheetExtensions = new HashSet<string> { "css" };
            this.imageExtensions = new HashSet<string> { "png", "jpg", "jpeg", "gif", "svg" };
        }

        public IList<string> RetrieveThemeNames(ProjectDco project, IEnumerable<LibraryDco> libraries)
        {
            // The set merges a theme defined in several libraries into one name. Its default
            // comparer keeps Dark and dark apart, and the order of the returned list is not
            // defined.
            HashSet<string> themeNames = new HashSet<string>();
            foreach (LibraryDco libraryDco in libraries)
            {
                var themeBasePath = this.FileSystemPathDao.GetThemeResourceBasePath(project, libraryDco);
                // A library without a theme base path adds nothing.
                if (this.FileSystemAccessService.DirectoryExists(themeBasePath))
                {
                    // Only directories count as themes; files lying next to them are ignored.
                    foreach (var directory in this.FileSystemAccessService.EnumerateFileSystemEntries(themeBasePath, "*", false).Where(x => this.FileSystemAccessService.IsDirectory(x)))
                    {
                        themeNames.Add(Path.GetFileName(directory));
                    }
                }
            };

            return themeNames.ToList();
        }

        /// <summary>
        /// A missing resource folder gives an empty list rather than an error, and every
        /// non-directory entry found becomes a carrier.
        /// </summary>
        public IList<ThemeResourceDco> RetrieveThemeResources(ProjectDco project, LibraryDco library, string themeName, string fileType)
        {
            var themeResources = new List<ThemeResourceDco>();

            var resourcePath = this.FileSystemPathDao.GetThemeResourcePath(project, library, themeName, fileType);
            if (this.FileSystemAccessService.DirectoryExists(resourcePath))
            {
                foreach (var file in this.FileSystemAccessService.EnumerateFileSystemEntries(resourcePath, "*", true).Where(x => this.FileSystemAccessService.IsDirectory(x) == false))
                {
                    var themeResource = this.CreateResourceDcoFromFileName(project, library, themeName, file);
                    if (themeResource != null)
                    {
                        themeResources.Add(themeResource);
                    }
                }
            }

            return themeResources;
        }

        public void Save(PersistencePathDetailsDco persistencePathDetails, Stream contentStream)
        {
            // The containing folder is created first because Write receives only the file path.
            this.FileSystemAccessService.CreateDirectory(Path.GetDirectoryName(persistencePathDetails.GetPersistencePath()));
            this.FileSystemAccessService.Write(persistencePathDetails.GetPersistencePath(), contentStream);
        }

        /// <summary>
        /// Matching ignores case, but the stored extension keeps it: Logo.PNG gives png for the
        /// lookup, so the result has type Image, name Logo and extension PNG. A name without an
        /// extension gets an empty extension and type Other.
        /// </summary>
        public ThemeResourceDco CreateResourceDcoFromFileName(ProjectDco project, LibraryDco library, string themeName, string resourceFileName)
        {
            var fileExtension = Path.GetExtension(resourceFileName).TrimStart('.').ToLower();

            ThemeResourceType resourceType;
            if (this.imageExtensions.Contains(fileExtension))
            {
                resourceType = ThemeResourceType.Image;
            }
            else if (this.stylesheetExtensions.Contains(fileExtension))
            {
                resourceType = ThemeResourceType.Style;
            }
            else
            {
                resourceType = ThemeResourceType.Other;
            }

            return new ThemeResourceDco(library, project, themeName, resourceType, Path.GetFileNameWithoutExtension(resourceFileName), Path.GetExtension(resourceFileName).TrimStart('.'));
        }

        /// <summary>
        /// Builds the file-to-resource map and returns only its values.
        /// </summary>
        public IEnumerable<EditableComponentDco> LoadComponentDefinitions(
            ProjectDco project,
            LibraryDco library,
            IEnumerable<FileDetailDco> fileDetailDcos)
        {
            this.LoadComponentDefinitions(project, library, fileDetailDcos, out var editableComponentDcos);
            return editableComponentDcos.Select(entry => entry.Value);
        }

        /// <summary>
        /// File details whose name does not start with the library's theme base path are skipped;
        /// that comparison ignores case in the current culture. A repeated file detail makes
        /// Dictionary.Add throw.
        /// </summary>
        public void LoadComponentDefinitions(ProjectDco project, LibraryDco library, IEnumerable<FileDetailDco> fileDetailDcos, out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();
            var themePath = this.FileSystemPathDao.GetThemeResourceBasePath(project, library);
            foreach (var fileDetailDco in fileDetailDcos)
            {
                if (fileDetailDco.Name.StartsWith(themePath, StringComparison.CurrentCultureIgnoreCase))
                {
                    // After RemoveAll is applied with the base path, the first non-empty segment,
                    // split on either separator, is the theme name: a remainder of /Dark/img/a.png
                    // gives Dark. Indexing [0] needs at least one segment to remain.
                    var themeName = fileDetailDco.Name.RemoveAll(themePath).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)[0];
                    editableComponentDcos.Add(fileDetailDco, this.CreateResourceDcoFromFileName(project, library, themeName, fileDetailDco.Name));
                }
            }
        }

        /// <summary>
        /// Does the same mapping, but each file detail picks its own library through getLibrary. A
        /// null library skips the file, and the base path is resolved per file because it depends
        /// on the library.
        /// </summary>
        public void LoadComponentDefinitions(ProjectDco project, Func<string, LibraryDco> getLibrary, IEnumerable<FileDetailDco> fileDetailDcos, out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();

            foreach (var fileDetailDco in fileDetailDcos)
            {
                var library = getLibrary(fileDetailDco.Name);
                if (library != null)
                {
                    var themePath = this.FileSystemPathDao.GetThemeResourceBasePath(project, library);

                    if (fileDetailDco.Name.StartsWith(themePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        var themeName = fileDetailDco.Name.RemoveAll(themePath).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)[0];
                        editableComponentDcos.Add(fileDetailDco, this.CreateResourceDcoFromFileName(project, library, themeName, fileDetailDco.Name));
                    }
                }
            }
        }
    }
}
