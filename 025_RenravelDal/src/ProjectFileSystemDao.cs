/*
 * Gathers Project.config files from every configured project location, in the order of
 * settings.ProjectLocations. It first creates any location folder that does not exist, so the
 * search runs against an existing, possibly empty, directory. Any failure is logged with the
 * context "finding projects" and rethrown unchanged.
 */
namespace Renravel.Dal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;

    public class ProjectFileSystemDao : FileSystemDao, IProjectFileSystemDao
    {
        #region Constructors and Destructors

        public ProjectFileSystemDao(IFileSystemAccessService fileSystemAccessService, ISettings settings)
            : base(fileSystemAccessService)
        {
            this.settings = settings;
        }

        #endregion

        public IEnumerable<FileDetailDco> FindProjects()
        {
            try
            {
                // Results from all locations are concatenated with no removal of duplicates.
                // AddRange enumerates each search inside the try, so errors raised during
                // enumeration are logged here rather than in the caller.
                var fileSystemEntries = new List<FileDetailDco>();

                foreach (var localPath in settings.ProjectLocations.Select(location => location.LocalProjectPath))
                {
                    if (!this.FileSystemAccessService.DirectoryExists(localPath))
                    {
                        this.FileSystemAccessService.CreateDirectory(localPath);
                    }

                    fileSystemEntries.AddRange(this.FindFileSystemEntries(localPath, "Project.config"));
                }

                return fileSystemEntries;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding projects");
                throw;
            }
        }

        #region Fields

        private readonly ISettings settings;

        #endregion
    }
}
