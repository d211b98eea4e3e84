/*
 * Defines the location-availability-change event, with LocationAvailabilityChangeEventData as its
 * payload.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class LocationAvailabilityChangeEvent : CompositeEventBase<LocationAvailabilityChangeEvent, LocationAvailabilityChangeEventData>
    {
    }
}
