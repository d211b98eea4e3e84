/*
 * Pairs the model-deleted event with its ModelDeletedEventData payload, adding no members.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class ModelDeletedEvent : CompositeEventBase<ModelDeletedEvent, ModelDeletedEventData>
    {
    }
}
