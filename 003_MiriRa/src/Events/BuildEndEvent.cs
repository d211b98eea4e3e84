/*
 * Defines the build-end event, which reuses the empty BuildEventData payload.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class BuildEndEvent : CompositeEventBase<BuildEndEvent, BuildEventData>
    {
    }
}
