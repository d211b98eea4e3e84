/*
 * Locates an external reference resource by name, with the base details fixed to file component
 * type, invalid model type and no model identifier.
 */
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common;
using Renravel.Common.ServiceLocation;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class ExternalReferenceResourcePersistencePathDetailsDco : PersistencePathDetailsDco
    {

        public string Name { get; set; }

        public ExternalReferenceResourcePersistencePathDetailsDco(ProjectDco projectDco, LibraryDco libraryDco, string name)
        : base(projectDco, libraryDco, Common.Configuration.ComponentType.File, ModelType.Invalid, null)
        {
            Name = name;
        }

        /// <summary>
        /// Skips the base class cache and asks the path service on every call, passing the project,
        /// library and name.
        /// </summary>
        public override string GetPersistencePath()
        {
            return ServiceFactory.Current.Create<IFileSystemPathDao>().GetExternalReferenceResourcePath(ProjectDco, LibraryDco, Name);
        }
    }
}
