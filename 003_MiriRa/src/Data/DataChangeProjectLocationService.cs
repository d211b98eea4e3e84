/*
 * Extends the project location service so that every DAO returned by GetLocationDao also announces
 * its availability through an event.
 */
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Events;
using MiriRa.Project;
using System.Runtime.CompilerServices;

namespace MiriRa.Data
{
    [Singleton]
    public class DataChangeProjectLocationService : ProjectLocationService, IDataChangeProjectLocationService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataChangeProjectLocationService(ILocationDaoFactory locationDaoFactory, IFileSystemPathDao fileSystemPathDao)
            : base(locationDaoFactory, fileSystemPathDao)
        { }
        
        /// <summary>
        /// Hides the base Current so that calls made through this type resolve the singleton
        /// registered for IDataChangeProjectLocationService.
        /// </summary>
        public new static IDataChangeProjectLocationService Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ServiceFactory.Current.GetSingleton<IDataChangeProjectLocationService>();
        }

        /// <summary>
        /// Gets the location Dao
        /// </summary>
        /// <param name="locationDco">The location DCO</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ILocationDao GetLocationDao(LocationDco locationDco)
        {
            var dao = _locationDaoFactory.Create(locationDco, true);
            // Published on every call before the DAO is returned, with no comparison to an earlier
            // state, so listeners hear about each DAO that is created.
            LocationAvailabilityChangeEvent.PublishEvent(new LocationAvailabilityChangeEventData(dao.Availability));
            return dao;
        }
    }
}
