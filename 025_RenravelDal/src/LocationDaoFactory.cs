/*
 * Chooses and constructs the location DAO for a location. A Team Foundation Server location gets a
 * TfsLocationDao when the server answers, and an OfflineTfsLocationDao otherwise. A local, null or
 * unrecognized location gets a LocalFileSystemLocationDao. Availability checks are throttled by a
 * static timestamp and a per-instance last result, so while the server is unreachable it is probed
 * at most once every 10 seconds. Creation failures are logged and rethrown.
 */
using System;
using System.Threading;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    [Singleton]
    public class LocationDaoFactory : ILocationDaoFactory
    {
        private readonly IFileSystemPathDao m_FileSystemPathDao;
        private readonly ILibraryDao m_LibraryDao;
        private readonly IProjectDao m_ProjectDao;
        private readonly ISettings m_Settings;
        /// <summary>
        /// Ticks of the last probe, shared by all instances. It starts at 0, which is year 1, so
        /// the very first check always probes.
        /// </summary>
        private static long s_LastUpdate;
        /// <summary>
        /// Result of the last probe. While it is true, every call probes again, so a server that
        /// has just dropped is noticed at once.
        /// </summary>
        private bool m_LastAvailable;

        public LocationDaoFactory(
            ISettings settings,
            IProjectDao projectDao,
            ILibraryDao libraryDao,
            IFileSystemPathDao fileSystemPathDao)
        {
            m_Settings = settings;
            m_ProjectDao = projectDao;
            m_LibraryDao = libraryDao;
            m_FileSystemPathDao = fileSystemPathDao;
        }

        public ILocationDao Create(LocationDco locationDco, bool attemptRetry = false)
        {
            try
            {
                // A null location falls through the ?? to the local file system branch, so only a
                // non-null location can reach the TFS case.
                switch (locationDco?.LocationType ?? LocationType.LocalFileSystem)
                {
                    case LocationType.TeamFoundationServer:
                        Func<ILocationDao> tfsLocationDaoFactory = () =>
                        {
                            // The type pattern both checks and casts. A location typed as TFS that
                            // is not a TfsLocationDco throws ArgumentException, which the outer
                            // catch logs and rethrows.
                            if (!(locationDco is TfsLocationDco tfsLocationDco))
                            {
                                string message = "Location details are not compatible with the location type " + locationDco.LocationType;
                                throw new ArgumentException(message, nameof(locationDco));
                            }

                            return CreateTfsLocationDao(tfsLocationDco, attemptRetry, 0);
                        };

                        return tfsLocationDaoFactory();
                    
                    case LocationType.LocalFileSystem:
                    default:
                        return new LocalFileSystemLocationDao(locationDco, m_Settings, m_ProjectDao, m_LibraryDao, m_FileSystemPathDao);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating location data access object for location [{0}]", locationDco);
                throw;
            }
        }

        private ILocationDao CreateTfsLocationDao(TfsLocationDco locationDco, bool attemptRetry = false, int retryCount = 0)
        {
            TfsLocationDao tfsLocationDao;
            if (!IsAvailable(locationDco, out tfsLocationDao))
            {
                // The post-increment compares the old value, so counts 0, 1 and 2 pass. That
                // allows up to three retries, four probes in all, and about 30 seconds of sleeping
                // before falling back to the offline DAO.
                if (attemptRetry && retryCount++ < 3)
                {
                    // Failed to connect to the TFS server, wait 10 seconds and try again
                    Thread.Sleep(10000);
                    return CreateTfsLocationDao(locationDco, true, retryCount);
                }

                return new OfflineTfsLocationDao(locationDco, m_Settings, m_ProjectDao, m_LibraryDao, m_FileSystemPathDao);
            }

            return tfsLocationDao;
        }

        private bool IsAvailable(TfsLocationDco locationDco, out TfsLocationDao tfsLocationDao)
        {
            // A TfsLocationDao is constructed on every call, even when the cached result is
            // returned without probing.
            tfsLocationDao = new TfsLocationDao(locationDco, m_Settings, m_LibraryDao, m_ProjectDao, m_FileSystemPathDao);

            bool result = m_LastAvailable;
            // Example: if the last probe failed 4 seconds ago, false is returned without probing;
            // if it failed 12 seconds ago, the server is probed again. The 10-second sleep before
            // each retry always clears this window.
            if (m_LastAvailable || (DateTime.Now - new DateTime(s_LastUpdate)).TotalSeconds > 10)
            {
                result = tfsLocationDao.CheckAvailable();
                s_LastUpdate = DateTime.Now.Ticks;
                m_LastAvailable = result;
            }

            return result;
        }
    }
}
