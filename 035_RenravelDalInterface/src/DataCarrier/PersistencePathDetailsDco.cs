/*
 * Base description of where a model component is persisted: project, library, component type,
 * model type and an identifier. The base GetPersistencePath asks the file-system path service by
 * model identifier and type. Subclasses override it to locate other kinds of resources from their
 * own fields.
 */
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class PersistencePathDetailsDco
    {
        public ProjectDco ProjectDco { get; set; }

        public LibraryDco LibraryDco { get; set; }

        public ModelType ModelType { get; set; }

        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Everything from the model which can be represented as an identifier
        /// </summary>
        public Identifier ModelIdentifier { get; set; }

        /// <summary>
        /// Holds the path after its first lookup and is never reset, so changing the properties
        /// afterwards does not change the returned path.
        /// </summary>
        private string _persistencePath;

        /// <summary>
        /// Leaves every property at its default so subclasses, such as the theme resource details,
        /// can assign them one by one.
        /// </summary>
        public PersistencePathDetailsDco()
        {
        }

        public PersistencePathDetailsDco(ProjectDco projectDco, LibraryDco libraryDco, ComponentType componentType, ModelType modelType, Identifier modelIdentifier)
        {
            ProjectDco = projectDco;
            LibraryDco = libraryDco;
            ComponentType = componentType;
            ModelType = modelType;
            ModelIdentifier = modelIdentifier;
        }

        /// <summary>
        /// If the service returns null, the ?? check sees null again and the lookup repeats on the
        /// next call.
        /// </summary>
        public virtual string GetPersistencePath()
        {
            return _persistencePath ?? (_persistencePath = ServiceFactory.Current.Create<IFileSystemPathDao>().GetFileSystemPath(ProjectDco, LibraryDco, ModelIdentifier, ModelType));
        }
    }
}
