/*
 * Turns icon files under a library's view element icon base path into CategoryIconDco objects, and
 * writes icon content back to disk. Each icon's category name and hover flag come from its file
 * name. The LoadComponentDefinitions overloads filter a given list of files by that base path,
 * either for one known library or for a library looked up per file. RetrieveCategoryIcons instead
 * enumerates the icon directory itself through the file system service. All of them share
 * LoadCategoryIcon for parsing names, and every base path comes from the injected path DAO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    /// <summary>
    /// Data access object responsible for loading and persisting <see cref="CategoryIconDco"/>s.
    /// </summary>
    [UsedImplicitly]
    public class CategoryIconDao : ICategoryIconDao
    {
        private readonly IFileSystemAccessService _fileSystemAccessService;
        private readonly IFileSystemPathDao _fileSystemPathDao;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CategoryIconDao(IFileSystemPathDao fileSystemPathDao, IFileSystemAccessService fileSystemAccessService)
        {
            _fileSystemPathDao = fileSystemPathDao;
            _fileSystemAccessService = fileSystemAccessService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<EditableComponentDco> LoadComponentDefinitions(ProjectDco projectDco, LibraryDco libraryDco,
            IEnumerable<FileDetailDco> fileDetailDcos)
        {
            // Delegates to the dictionary overload and returns only its values, dropping which
            // file each icon came from.
            LoadComponentDefinitions(projectDco, libraryDco, fileDetailDcos, out var categoryIconDcos);

            return categoryIconDcos
                .Select(entry => entry.Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadComponentDefinitions(ProjectDco projectDco, LibraryDco libraryDco,
            IEnumerable<FileDetailDco> fileDetailDcos,
            out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();
            // The base path is computed once, since every file here is checked against the same
            // library.
            var iconPath = _fileSystemPathDao.GetViewElementIconBasePath(projectDco, libraryDco);

            foreach (var fileDetailDco in fileDetailDcos)
            {
                // A case-insensitive prefix test on the full file path; files outside the icon
                // folder are skipped and get no dictionary entry.
                if (fileDetailDco.Name.StartsWith(iconPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    var categoryIconDco = LoadCategoryIcon(fileDetailDco.Name, projectDco, libraryDco);
                    // Dictionary.Add throws if this FileDetailDco key is already present, so each
                    // file must appear only once in the input.
                    editableComponentDcos.Add(fileDetailDco, categoryIconDco);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadComponentDefinitions(ProjectDco projectDco, Func<string, LibraryDco> getLibrary,
            IEnumerable<FileDetailDco> fileDetailDcos,
            out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();

            foreach (var fileDetailDco in fileDetailDcos)
            {
                // The callback chooses the owning library from the file name, and files it maps to
                // null are skipped. The base path is recomputed for each file because the library
                // can differ from one file to the next.
                var library = getLibrary(fileDetailDco.Name);
                if (library == null)
                {
                    continue;
                }

                var iconPath = _fileSystemPathDao.GetViewElementIconBasePath(projectDco, library);

                if (fileDetailDco.Name.StartsWith(iconPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    var categoryIconDco = LoadCategoryIcon(fileDetailDco.Name, projectDco, library);
                    editableComponentDcos.Add(fileDetailDco, categoryIconDco);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<CategoryIconDco> RetrieveCategoryIcons(ProjectDco project, LibraryDco library)
        {
            var categoryIcons = new List<CategoryIconDco>();
            var iconPath = _fileSystemPathDao.GetViewElementIconBasePath(project, library);

            if (_fileSystemAccessService.DirectoryExists(iconPath))
            {
                // The enumeration is recursive (third argument true) and drops directory entries,
                // so icons in subfolders are included.
                foreach (var file in _fileSystemAccessService.EnumerateFileSystemEntries(iconPath, "*", true).Where(n => !_fileSystemAccessService.IsDirectory(n)))
                {
                    var categoryIcon = LoadCategoryIcon(file, project, library);
                    if (categoryIcon != null)
                    {
                        categoryIcons.Add(categoryIcon);
                    }
                }
            }

            return categoryIcons;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save(PersistencePathDetailsDco persistencePathDetails, Stream contentStream)
        {
            // Creates the parent directory first so Write has a folder to write into; the
            // persistence path is computed once for each of the two calls.
            _fileSystemAccessService.CreateDirectory(Path.GetDirectoryName(persistencePathDetails.GetPersistencePath()));
            _fileSystemAccessService.Write(persistencePathDetails.GetPersistencePath(), contentStream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CategoryIconDco LoadCategoryIcon(string filePath, ProjectDco project, LibraryDco library)
        {
            // \w matches letters, digits and underscore but not a hyphen. So for "Alarm-Hover",
            // Category is "Alarm" and Hover is "-Hover", which makes isHover true. For "Alarm"
            // alone the Hover group is empty and isHover is false. The pattern is not anchored, so
            // a leading non-word character is skipped, and the name is taken without directory or
            // extension.
            var regex = new Regex(@"(?<Category>\w+)(?<Hover>-Hover)*");
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);

            var match = regex.Match(fileNameWithoutExtension);
            var categoryName = match.Groups["Category"].Value;
            var isHover = !match.Groups["Hover"].Value.IsNullOrEmpty();

            return new CategoryIconDco(categoryName, project, library, isHover);
        }
    }
}
