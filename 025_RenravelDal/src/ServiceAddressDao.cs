/*
 * Builds ServiceAddressDco objects for files under a library's service-address base folder, either
 * by filtering a given list of model files or by scanning that folder. Every
 * LoadComponentDefinitions overload ends in the one taking a library lookup function, which keys
 * each result by its FileDetailDco. Each address is named after its file, with the deleted-model
 * extension removed.
 */
namespace Renravel.Dal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    public class ServiceAddressDao : IServiceAddressDao
    {
        #region Fields

        private readonly IFileSystemAccessService fileSystemAccessService;

        private readonly IFileSystemPathDao fileSystemPathDao;

        private readonly ISettings settings;

        #endregion

        #region Public Methods and Operators

        public ServiceAddressDao(IFileSystemPathDao fileSystemPathDao, ISettings settings, IFileSystemAccessService fileSystemAccessService)
        {
            this.fileSystemPathDao = fileSystemPathDao;
            this.settings = settings;
            this.fileSystemAccessService = fileSystemAccessService;
        }

        public IEnumerable<EditableComponentDco> LoadComponentDefinitions(ProjectDco projectDco, LibraryDco libraryDco, IEnumerable<FileDetailDco> modelFileDetailDcos)
        {
            // The returned sequence is a lazy Select over the dictionary's values, so it carries
            // no keys and follows the dictionary's enumeration order.
            this.LoadComponentDefinitions(projectDco, libraryDco, modelFileDetailDcos, out Dictionary<FileDetailDco, EditableComponentDco> serviceAddressDcos);

            return serviceAddressDcos.Select(entry => entry.Value);
        }

        public void LoadComponentDefinitions(ProjectDco projectDco, LibraryDco libraryDco, IEnumerable<FileDetailDco> modelFileDetailDcos, out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            // ReSharper disable once ImplicitlyCapturedClosure
            this.LoadComponentDefinitions(projectDco, path => libraryDco, modelFileDetailDcos, out editableComponentDcos);
        }

        public void LoadComponentDefinitions(ProjectDco projectDco, Func<string, LibraryDco> getLibraryDco, IEnumerable<FileDetailDco> modelFileDetailDcos, out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();
            foreach (var fileDetailDco in modelFileDetailDcos)
            {
                // The lookup receives the file's Name, and a null result skips the file.
                var libraryDco = getLibraryDco(fileDetailDco.Name);

                if (libraryDco == null)
                {
                    continue;
                }

                // Computed per file, because each file can resolve to a different library and so
                // to a different base path.
                var serviceAddressBasePath = this.fileSystemPathDao.GetServiceAddressBasePath(projectDco, libraryDco);
                // A plain case-insensitive, current-culture string prefix test on the full path
                // decides whether the file counts as a service address.
                if (fileDetailDco.Name.StartsWith(serviceAddressBasePath, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Dictionary.Add throws ArgumentException if the same FileDetailDco key
                    // appears twice in the input.
                    editableComponentDcos.Add(fileDetailDco, this.InitialiseServiceAddressDco(fileDetailDco.Name, projectDco, libraryDco));
                }
            }
        }

        public IList<ServiceAddressDco> RetrieveServiceAddresses(ProjectDco project, LibraryDco library)
        {
            var serviceAddresses = new List<ServiceAddressDco>();

            var serviceAddressPath = this.fileSystemPathDao.GetServiceAddressBasePath(project, library);
            // A missing folder yields an empty list rather than an error.
            if (this.fileSystemAccessService.DirectoryExists(serviceAddressPath))
            {
                // Directory entries are filtered out, so only files become addresses.
                var filteredEntries = this.fileSystemAccessService.EnumerateFileSystemEntries(
                    serviceAddressPath, "*", true).Where(entry => !this.fileSystemAccessService.IsDirectory(entry));

                foreach (var filteredEntry in filteredEntries)
                {
                    var serviceAddresseDco = this.InitialiseServiceAddressDco(filteredEntry, project, library);
                    if (serviceAddresseDco != null)
                    {
                        serviceAddresses.Add(serviceAddresseDco);
                    }
                }
            }

            return serviceAddresses;
        }
        #endregion

        #region Private Methods

        private ServiceAddressDco InitialiseServiceAddressDco(string path, ProjectDco project, LibraryDco library)
        {
            // The setting gets a leading dot, so for example deleted becomes .deleted.
            // RemoveLastOccurrence receives that text together with the file name, which
            // Path.GetFileName has stripped of its directory.
            var deletedModelFileExtension = $".{this.settings.DeletedModelFileExtension}";

            return new ServiceAddressDco(Path.GetFileName(path).RemoveLastOccurrence(deletedModelFileExtension), project, library);
        }

        #endregion
    }
}
