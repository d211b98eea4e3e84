/*
 * Locates library descriptor files for a project and resolves library paths. Base paths come from
 * IFileSystemPathDao, and the search is done by the inherited FindFileSystemEntries. Regular
 * libraries are found by "Library.config" under the library base path, and implementation
 * libraries by "Implementation.config" under their own base path. Each method logs failures with
 * the project or library name and rethrows.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
	public class LibraryFileSystemDao : FileSystemDao, ILibraryFileSystemDao
	{
		private readonly IFileSystemPathDao fileSystemPathDao;

		public LibraryFileSystemDao( IFileSystemAccessService fileSystemAccessService, IFileSystemPathDao fileSystemPathDao )
			: base( fileSystemAccessService )
		{
			this.fileSystemPathDao = fileSystemPathDao;
		}

		public IEnumerable<FileDetailDco> FindLibraries( ProjectDco projectDco )
		{
			try
			{
				return FindFileSystemEntries( fileSystemPathDao.GetLibraryBasePath( projectDco ), "Library.config" );
			}
			catch( Exception exception )
			{
				var parameterString = ExceptionLogger.Try( () => projectDco.Name );
				ExceptionLogger.LogException( exception, "finding libraries for project [{0}]", parameterString );
				// re-throw exception
				throw;
			}
		}

		public IEnumerable<FileDetailDco> FindImplementationLibraries( ProjectDco projectDco )
		{
			try
			{
				return FindFileSystemEntries( fileSystemPathDao.GetImplementationLibraryBasePath( projectDco ), "Implementation.config" );
			}
			catch( Exception exception )
			{
				var parameterString = ExceptionLogger.Try( () => projectDco.Name );
				ExceptionLogger.LogException( exception, "finding implementation libraries for project [{0}]", parameterString );
				// re-throw exception
				throw;
			}
		}

		/// <summary>
		/// Path computation is left to fileSystemPathDao; this method only adds error logging with
		/// the library name.
		/// </summary>
		public string GetLibraryPath( ProjectDco projectDco, LibraryDco libraryDco )
		{
			try
			{
				return fileSystemPathDao.GetLibraryPath( projectDco, libraryDco );
			}
			catch( Exception exception )
			{
				var parameterString = ExceptionLogger.Try( () => libraryDco.Name );
				ExceptionLogger.LogException( exception, "getting path for library [{0}]", parameterString );
				// re-throw exception
				throw;
			}
		}
	}
}
