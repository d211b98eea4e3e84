/*
 * Pairs a self-typed composite event with a data class holding the updated external process
 * definition, which the constructor sets and the public setter can replace.
 */
using Renravel.Common.Events;
using MiriRa.ExternalService;

namespace MiriRa.Events
{
    public class ExternalBehaviorUpdatedEvent : CompositeEventBase<ExternalBehaviorUpdatedEvent, ExternalBehaviorUpdatedEventData>
    {
    }

    public class ExternalBehaviorUpdatedEventData : EventDataBase
    {
        public IExternalProcessDefinition ExternalBehavior { get; set; }

        public ExternalBehaviorUpdatedEventData(IExternalProcessDefinition externalBehavior)
        {
            ExternalBehavior = externalBehavior;
        }
    }
}
