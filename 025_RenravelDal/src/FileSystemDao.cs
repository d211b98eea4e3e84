/*
 * Base for data access objects that scan a folder tree into FileDetailDco nodes through an
 * IFileSystemAccessService. Both finders build one node per listed entry, mark directories,
 * recurse into them, and attach child lists only when they are non-empty. One filters by file
 * extensions with an optional depth limit; the other filters by a search pattern with no limit.
 * Both throw DirectoryNotFoundException when a folder they are about to list is missing.
 */
#region Using Directives

using System.Collections.Generic;
using Renravel.Common;
using System.IO;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;

#endregion

namespace Renravel.Dal
{
    public abstract class FileSystemDao
    {
        /// <summary>
        /// The setter is protected, so subclasses can swap the service after construction.
        /// </summary>
        protected IFileSystemAccessService FileSystemAccessService { get; set; }

        public FileSystemDao( IFileSystemAccessService fileSystemAccessService )
        {
            this.FileSystemAccessService = fileSystemAccessService;
        }

        protected List<FileDetailDco> FindFileSystemEntries( string directory, string[] fileExtensions, int maxDepth )
        {
            // Starts the recursion at depth 0; a negative maxDepth means no limit.
            return FindFileSystemEntries( directory, fileExtensions, maxDepth, 0 );
        }

        private List<FileDetailDco> FindFileSystemEntries( string directory, string[] fileExtensions, int maxDepth, int depth )
        {
            // For example, maxDepth 1 lists the start folder at depth 0, but its subfolders are
            // visited at depth 1 and return empty lists, so they appear without children. maxDepth
            // 0 returns an empty list without even checking that the folder exists.
            var fileDetailDcos = new List<FileDetailDco>();

            // only search when maxDepth negative, or the depth of the search is less than the maximum search depth
            if( maxDepth < 0 || depth < maxDepth )
            {
                if( !FileSystemAccessService.DirectoryExists( directory ) )
                {
                    throw new DirectoryNotFoundException( "The specified entity file directory does not exist." );
                }

                foreach( string entry in FileSystemAccessService.EnumerateFileSystemEntriesByExtension( directory, fileExtensions, true, false ) )
                {
                    var fileDetailDco = new FileDetailDco { Name = entry };

                    if( FileSystemAccessService.IsDirectory( entry ) )
                    {
                        fileDetailDco.IsDirectory = true;

                        var children = FindFileSystemEntries( entry, fileExtensions, maxDepth, depth + 1 );

                        // Empty subfolders leave ChildItems unassigned rather than setting an
                        // empty list.
                        if( children.Count > 0 )
                        {
                            fileDetailDco.ChildItems = children;
                        }

                        fileDetailDcos.Add( fileDetailDco );
                    }
                    else
                    {
                        fileDetailDcos.Add( fileDetailDco );
                    }
                }
            }

            return fileDetailDcos;
        }

        protected List<FileDetailDco> FindFileSystemEntries( string directory, string searchPattern )
        {
            if( !FileSystemAccessService.DirectoryExists( directory ) )
            {
                throw new DirectoryNotFoundException( "The specified entity file directory does not exist." );
            }

            IEnumerable<string> fileSystemEntries = FileSystemAccessService.EnumerateFileSystemEntries( directory, searchPattern );
            var fileDetailDcos = new List<FileDetailDco>();

            foreach( var entry in fileSystemEntries )
            {
                var fileDetailDco = new FileDetailDco { Name = entry };

                if( FileSystemAccessService.IsDirectory( entry ) )
                {
                    fileDetailDco.IsDirectory = true;

                    // The same search pattern is applied at every level, and recursion continues
                    // as long as subfolders appear in the listing.
                    var children = FindFileSystemEntries( entry, searchPattern );
                    if( children.Count > 0 )
                    {
                        fileDetailDco.ChildItems = children;
                    }

                    fileDetailDcos.Add( fileDetailDco );
                }
                else
                {
                    fileDetailDcos.Add( fileDetailDco );
                }
            }

            return fileDetailDcos;
        }
    }
}
