/*
 * Gives access to a library repository whose location comes from the application settings,
 * forwarding each request to a location data-access object built for that location. The location
 * carrier is read from settings once and cached, but the data-access object is requested from the
 * factory on every use. Each public operation logs a failure with a description of what was being
 * attempted, then rethrows it so callers still see the exception. Synchronizing also publishes a
 * version-control event after the data-access call succeeds.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using MiriRa.Configuration;
using MiriRa.Events;
using System.Collections.Generic;

namespace MiriRa.Project
{
    [SingletonAttribute]
    public class LibraryRepositoryService : ILibraryRepositoryService
    {
        /// <summary>
        /// Supplied through the constructor and used to build data-access objects; it is also
        /// handed to the synchronize calls.
        /// </summary>
        private readonly ILocationDaoFactory m_locationDaoFactory;
        private Renravel.Dal.Interface.DataCarrier.Project.LocationDco m_localLocationDco = null;

        /// <summary>
        /// Resolved through the service locator on every read rather than stored.
        /// </summary>
        public static ILibraryRepositoryService Current { get => ServiceFactory.Current.GetSingleton<ILibraryRepositoryService>(); }

        private Renravel.Dal.Interface.DataCarrier.Project.LocationDco LocalLocationDco
        {
            // Settings are read only on the first access, so a later change to the configured
            // repository location is not seen by this instance.
            get => m_localLocationDco ??
                (m_localLocationDco = Renravel.Dal.Interface.DataCarrier.Project.LocationDco.FromLocationSettings(Settings.Current.LibraryRepositoryLocation));
        }
        private ILocationDao LocalLocationDao
        { 
            get
            { 
                // Each read asks the factory again, so every operation below works through
                // whatever object the factory returns for the cached location.
                return m_locationDaoFactory.Create(LocalLocationDco, false);
            } 
        }

        public LibraryRepositoryService(ILocationDaoFactory locationDaoFactory) : base()
        {
            m_locationDaoFactory = locationDaoFactory;
        }

        public IEnumerable<Renravel.Dal.Interface.DataCarrier.Project.LibraryDco> RetrieveAvailableLibraries()
        {
            try
            {
                return LocalLocationDao.GetLibraryData();
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving available libraries");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public Renravel.Dal.Interface.DataCarrier.Project.LibraryDco LocateLibraryContainingModelWithId(Identifier identifier)
        {
            try
            {
                return LocalLocationDao.LocateLibraryContainingModelWithId(identifier);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "locating a model with the id [{0}]", identifier);
                throw;
            }
        }

        public void ImportLibrary(Renravel.Dal.Interface.DataCarrier.Project.LibraryDco libraryToImport, IProjectDefinition destinationProject)
        {
            try
            {
                // Import makes the same data-access call as SynchronizeRemoteLibrary but publishes
                // no event afterwards.
                LocalLocationDao.SynchronizeRemoteLibrary(libraryToImport, destinationProject.ProjectDco, m_locationDaoFactory);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "importing library [{0}] into project [{1}]", libraryToImport, destinationProject);
                throw;
            }
        }

        public void SynchronizeRemoteLibrary(Renravel.Dal.Interface.DataCarrier.Project.LibraryDco libraryToSynchronize, IProjectDefinition destinationProject)
        {
            try
            {
                LocalLocationDao.SynchronizeRemoteLibrary(libraryToSynchronize, destinationProject.ProjectDco, m_locationDaoFactory);
                // Reached only when synchronization returned without an exception; otherwise the
                // catch logs, rethrows, and no event goes out.
                LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(libraryToSynchronize.Id, false));
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "synchronizing remote library [{0}] with project [{1}]", libraryToSynchronize, destinationProject);
                throw;
            }
        }

        public void PublishLibrary(IProjectDefinition projectDefinition, ILibraryDefinition libraryToPublish)
        {
            try
            {
                // Localization libraries are optional; when the dictionary is null, only the main
                // library is published.
                if (libraryToPublish.LocalizationLibraries != null)
                {
                    foreach (ILibraryDefinition localizationLibrary in libraryToPublish.LocalizationLibraries.Values)
                    {
                        LocalLocationDao.PublishLibrary(projectDefinition.ProjectDco, localizationLibrary.LibraryDco);
                    }
                }

                // The main library is published after all of its localization libraries, so if any
                // localization publish throws, the main library is not published.
                LocalLocationDao.PublishLibrary(projectDefinition.ProjectDco, libraryToPublish.LibraryDco);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "publishing library [{0}] in project [{1}]", libraryToPublish, projectDefinition);
                throw;
            }
        }
    }
}
