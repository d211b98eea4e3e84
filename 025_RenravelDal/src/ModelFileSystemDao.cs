/*
 * Finds model files by delegating to the base class's FindFileSystemEntries with the given
 * extensions and depth limit. Any failure is logged with the directory and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;

namespace Renravel.Dal
{
    public sealed class ModelFileSystemDao : FileSystemDao, IModelFileSystemDao
    {
        public ModelFileSystemDao(IFileSystemAccessService fileSystemAccessService)
            : base(fileSystemAccessService)
        {
        }

        public IEnumerable<FileDetailDco> FindModels(string directory, string[] modelFileExtensions, int maxDepth)
        {
            try
            {
                return FindFileSystemEntries(directory, modelFileExtensions, maxDepth);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding models in directory [{0}]", directory);

                throw;
            }
        }
    }
}
