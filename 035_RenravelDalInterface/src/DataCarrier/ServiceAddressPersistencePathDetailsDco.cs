/*
 * Locates a service address file from its own identifier, file extension and name, kept apart from
 * the base details, which are fixed to file type, invalid model type and a null model identifier.
 */
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class ServiceAddressPersistencePathDetailsDco : PersistencePathDetailsDco
    {
        /// <summary>
        /// Id and FileExtension have private setters, so only the constructor assigns them.
        /// </summary>
        private Identifier Id { get; set; }

        private string FileExtension { get; set; }

        public string Name { get; set; }


        public ServiceAddressPersistencePathDetailsDco(ProjectDco projectDco, LibraryDco libraryDco, Identifier serviceAddressId, string fileExtension, string serviceAddressName)
            : base(projectDco, libraryDco, Common.Configuration.ComponentType.File, ModelType.Invalid, null)
        {
            Id = serviceAddressId;
            FileExtension = fileExtension;
            Name = serviceAddressName;
        }

        /// <summary>
        /// Nothing is cached: each call asks the path service for the service address path using
        /// all five values.
        /// </summary>
        public override string GetPersistencePath()
        {
            return ServiceFactory.Current.Create<IFileSystemPathDao>().GetServiceAddressPath(ProjectDco, LibraryDco, Id, FileExtension, Name);
        }
    }
}
