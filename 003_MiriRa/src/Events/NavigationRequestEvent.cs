/*
 * Pairs a self-typed composite event with a data class holding one DestinationType value, given at
 * construction and publicly settable afterwards.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class NavigationRequestEvent : CompositeEventBase<NavigationRequestEvent, NavigationRequestEventData>
    {
    }

    public class NavigationRequestEventData : EventDataBase
    {
        public DestinationType DestinationType { get; set; } 

        public NavigationRequestEventData(DestinationType destinationType)
        {
            DestinationType = destinationType;
        }
    }
}
