/*
 * Path details for a file resource whose location is already known, so no path service is
 * consulted.
 */
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common;
using Renravel.Common.Configuration;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class FileResourcePersistencePathDetailsDco : PersistencePathDetailsDco
    {
        public string FilePath { get; set; }

        public FileResourcePersistencePathDetailsDco(string filePath, ComponentType componentType, ModelType modelType, ProjectDco projectDco, LibraryDco libraryDco)
        : base(projectDco, libraryDco, componentType, modelType, null)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Returns the stored path exactly as given, with no lookup or caching; ModelIdentifier
        /// stays null as set by the constructor.
        /// </summary>
        public override string GetPersistencePath()
        {
            return FilePath;
        }
    }
}
