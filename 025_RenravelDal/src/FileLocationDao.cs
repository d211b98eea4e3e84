/*
 * Abstract base for data access objects that keep projects at a file system location described by
 * a LocationDco. It holds the project, library and path collaborators for subclasses, which
 * implement Delete, CheckOut and Add. It also supplies shared steps: marking a file as deleted by
 * renaming it, guarding library edits, and creating the on-disk structure of a new project or
 * library. The file system service is not injected but fetched from the service factory on each
 * use.
 */
#region Using Directives

using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Dal.Properties;

#endregion

namespace Renravel.Dal
{
    public abstract class FileLocationDao : LocationDao
    {
        private readonly IFileSystemPathDao fileSystemPathDao;
        private readonly ILibraryDao libraryDao;
        /// <summary>
        /// The location assigned to every project created through CreateProjectStructure.
        /// </summary>
        private readonly LocationDco locationDco;
        private readonly IProjectDao projectDao;
        private readonly ISettings settings;

        protected FileLocationDao( LocationDco locationDco
                                 , ISettings settings
                                 , IProjectDao projectDao
                                 , ILibraryDao libraryDao
                                 , IFileSystemPathDao fileSystemPathDao )
            : base( settings )
        {
            this.locationDco = locationDco;
            this.settings = settings;
            this.fileSystemPathDao = fileSystemPathDao;
            this.projectDao = projectDao;
            this.libraryDao = libraryDao;
        }

        protected IProjectDao ProjectDao
        {
            get
            {
                return projectDao;
            }
        }

        protected IFileSystemPathDao FileSystemPathDao
        {
            get
            {
                return fileSystemPathDao;
            }
        }

        protected IFileSystemAccessService FileSystemAccessService
        {
            get
            {
                // Resolved from ServiceFactory.Current on every access, so it reflects whatever
                // factory is current at call time.
                return ServiceFactory.Current.GetSingleton<IFileSystemAccessService>();
            }
        }

        protected LocationDco LocationDco
        {
            get
            {
                return locationDco;
            }
        }

        protected ILibraryDao LibraryDao
        {
            get
            {
                return libraryDao;
            }
        }

        internal protected abstract void Delete( string filePath, bool keepDeletedFile );

        /// <summary>
        /// Convenience overload that always passes keepDeletedFile as true.
        /// </summary>
        internal protected void Delete( string filePath )
        {
            Delete( filePath, true );
        }

        internal protected abstract void CheckOut( string filePath );

        internal protected abstract void Add( string filePath );

        /// <summary>
        /// Renamed structure, e.g. 'Model.model' to 'Model.model.deleted'.
        /// Does not do this for folders  or files have extension '.deleted'.
        ///
        /// </summary>
        /// <param name="persistencePathDetailsDco"></param>
        protected void RenameDeletedFile( PersistencePathDetailsDco persistencePathDetailsDco )
        {
            string currentFileName = persistencePathDetailsDco.GetPersistencePath();
            RenameDeletedFile( currentFileName );
        }

        protected void RenameDeletedFile( string currentFileName )
        {
            // Directories are left alone, and a file whose extension already equals the deleted
            // extension is not renamed again. The extension comparison is ordinal and
            // case-sensitive.
            if( !FileSystemAccessService.IsDirectory( currentFileName ) && System.IO.Path.GetExtension( currentFileName ) != ( "." + this.settings.DeletedModelFileExtension ) )
            {
                // With a setting of 'deleted', 'Model.model' becomes 'Model.model.deleted', while
                // 'Model.model.deleted' is skipped by the check above.
                string newFileName = currentFileName + "." + this.settings.DeletedModelFileExtension;
                FileSystemAccessService.MoveFile( currentFileName, newFileName, true );
            }
        }

        /// <summary>
        /// Checks that the referenced library we are editing is not the current library
        /// </summary>
        /// <param name="persistencePathDetailsDco"></param>
        protected void GuardAgainstEditingReferencedLibraries( PersistencePathDetailsDco persistencePathDetailsDco )
        {
            // Guard.State fails if the library's id is in the project's referenced library
            // list, as the message says.
            Guard.State( persistencePathDetailsDco.ProjectDco.ReferencedLibraryIds.Contains( persistencePathDetailsDco.LibraryDco.Id ), "Cannot modify referenced libraries" );
        }

        protected void CreateProjectStructure( ProjectDco projectDco )
        {
            // Set before any path is computed, so the path lookups below receive the project with
            // this DAO's location.
            projectDco.LocationDco = LocationDco;

            // Directory.CreateDirectory also creates missing parent folders and does nothing if
            // the folder exists, so the config file can be saved next.
            System.IO.Directory.CreateDirectory( fileSystemPathDao.GetProjectConfigBasePath( projectDco ) );
            ProjectDao.SerializeProjectData( projectDco ).Save( fileSystemPathDao.GetProjectConfigPath( projectDco ) );
            // The mask config is written after the project config, from the default masks
            // resource.
            CreateMaskConfig( projectDco );
        }

        protected void CreateLibraryStructure( ProjectDco projectDco, LibraryDco libraryDco )
        {
            // Same pattern as CreateProjectStructure: create the library config folder, then save
            // the serialized library data into it.
            System.IO.Directory.CreateDirectory( fileSystemPathDao.GetLibraryConfigBasePath( projectDco, libraryDco ) );
            this.LibraryDao.SerializeLibraryData( libraryDco ).Save( fileSystemPathDao.GetLibraryConfigPath( projectDco, libraryDco ) );
        }

        private void CreateMaskConfig( ProjectDco projectDco )
        {
            string maskConfigFile = fileSystemPathDao.GetProjectMaskConfigPath( projectDco );
            FileSystemAccessService.WriteFile( maskConfigFile, Resources.DefaultMasks_config );
        }
    }
}
