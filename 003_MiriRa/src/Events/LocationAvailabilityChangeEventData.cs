/*
 * Event payload holding a LocationAvailability value, set by the constructor yet still publicly
 * settable afterwards.
 */
using Renravel.Common.Configuration;
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class LocationAvailabilityChangeEventData : EventDataBase
    {
        public LocationAvailability Availability { get; set; }

        public LocationAvailabilityChangeEventData(LocationAvailability availability)
        {
            Availability = availability;
        }
    }
}
