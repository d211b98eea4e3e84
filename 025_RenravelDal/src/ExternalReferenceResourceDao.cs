/*
 * Finds the external reference resource files of a library and wraps each one in a data carrier.
 * The three LoadComponentDefinitions overloads funnel into the last one, which keeps only files
 * lying under the library's resource base path supplied by IFileSystemPathDao.
 * RetrieveExternalReferenceResources instead lists that folder on disk. Both paths build carriers
 * through CreateExternalReferenceResourceDco, which names each resource after its file name with
 * the deleted-file suffix removed.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

#endregion

namespace Renravel.Dal
{
    [UsedImplicitly]
    public class ExternalReferenceResourceDao : IExternalReferenceResourceDao
    {
        private readonly IFileSystemAccessService fileSystemAccessService;
        private readonly IFileSystemPathDao fileSystemPathDao;
        private readonly ISettings settings;

        public ExternalReferenceResourceDao( IFileSystemPathDao fileSystemPathDao
                                           , IFileSystemAccessService fileSystemAccessService
                                           , ISettings settings )
        {
            this.fileSystemPathDao = fileSystemPathDao;
            this.fileSystemAccessService = fileSystemAccessService;
            this.settings = settings;
        }

        /// <summary>
        /// Returns all files under external reference resources that exist in the <paramref name="modelFileDetailDcos" />.
        /// </summary>
        public IEnumerable<EditableComponentDco> LoadComponentDefinitions( ProjectDco projectDco
                                                                         , LibraryDco libraryDco
                                                                         , IEnumerable<FileDetailDco> modelFileDetailDcos )
        {
            // Delegates to the dictionary overload and returns only its values; the projection is
            // lazy over that finished dictionary.
            LoadComponentDefinitions( projectDco, libraryDco, modelFileDetailDcos, out var modelFilesToExternalReferences );
            return modelFilesToExternalReferences.Select( entry => entry.Value );
        }

        public void LoadComponentDefinitions( ProjectDco projectDco
                                            , LibraryDco libraryDco
                                            , IEnumerable<FileDetailDco> modelFileDetailDcos
                                            , out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos )
        {
            // The lambda ignores the path, so every file is checked against the single given
            // library.
            LoadComponentDefinitions( projectDco, path => libraryDco, modelFileDetailDcos, out editableComponentDcos );
        }

        public void LoadComponentDefinitions( ProjectDco projectDco
                                            , Func<string, LibraryDco> getLibraryDco
                                            , IEnumerable<FileDetailDco> modelFileDetailDcos
                                            , out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos )
        {
            // A fresh dictionary is assigned on every call, so the out value is empty rather than
            // null when nothing matches.
            editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();

            foreach( var fileDetailDco in modelFileDetailDcos )
            {
                LibraryDco libraryDco = getLibraryDco( fileDetailDco.Name );

                // Files for which the resolver returns null are skipped rather than reported.
                if( libraryDco == null )
                {
                    continue;
                }

                var externalReferenceResourceFolderPath = fileSystemPathDao.GetExternalReferenceResourceBasePath( projectDco, libraryDco );

                // The base path is recomputed per file because the library can differ per file.
                // The match is a case-insensitive prefix test on the full file name under the
                // current culture.
                if( fileDetailDco.Name.StartsWith( externalReferenceResourceFolderPath, StringComparison.CurrentCultureIgnoreCase ) )
                {
                    // Dictionary.Add throws ArgumentException if an equal FileDetailDco key is
                    // already present, so the input must not repeat a file.
                    editableComponentDcos.Add( fileDetailDco, CreateExternalReferenceResourceDco( fileDetailDco.Name, projectDco, libraryDco ) );
                }
            }
        }

        /// <summary>
        /// Returns all defined external reference resources from disk.
        /// </summary>
        public IList<ExternalReferenceResourceDco> RetrieveExternalReferenceResources( ProjectDco project, LibraryDco library )
        {
            var externalReferenceResources = new List<ExternalReferenceResourceDco>();
            var libraryConfigBasePath = this.fileSystemPathDao.GetExternalReferenceResourceBasePath( project, library );

            // A missing resource folder is not an error; the method then returns an empty list.
            if( this.fileSystemAccessService.DirectoryExists( libraryConfigBasePath ) )
            {
                // Directories are filtered out, so only files become resources.
                var paths = fileSystemAccessService.EnumerateFileSystemEntries( libraryConfigBasePath, "*", true ).Where( filePath => !fileSystemAccessService.IsDirectory( filePath ) );

                foreach( var path in paths )
                {
                    ExternalReferenceResourceDco dco = CreateExternalReferenceResourceDco( path, project, library );
                    if( dco != null )
                    {
                        externalReferenceResources.Add( dco );
                    }
                }
            }

            return externalReferenceResources;
        }

        private ExternalReferenceResourceDco CreateExternalReferenceResourceDco( string path, ProjectDco project, LibraryDco library )
        {
            // For example, a DeletedModelFileExtension of 'deleted' gives the suffix '.deleted',
            // so 'Logo.png.deleted' becomes the resource name 'Logo.png'.
            var suffix = string.Format( ".{0}", settings.DeletedModelFileExtension );
            return new ExternalReferenceResourceDco( Path.GetFileName( path ).RemoveLastOccurrence( suffix ), project, library );
        }
    }
}
