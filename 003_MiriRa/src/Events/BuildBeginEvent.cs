/*
 * Defines the build-begin event and the empty payload type that BuildEndEvent also uses.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BuildBeginEvent : CompositeEventBase<BuildBeginEvent, BuildEventData>
    {
    }

    public class BuildEventData : EventDataBase
    {
    }
}
