/*
 * Pairs a self-typed composite event with a data class holding the deleted external process
 * definition, which the constructor sets and the public setter can replace.
 */
using Renravel.Common.Events;
using MiriRa.ExternalService;

namespace MiriRa.Events
{
    public class ExternalBehaviorDeletedEvent : CompositeEventBase<ExternalBehaviorDeletedEvent, ExternalBehaviorDeletedEventData>
    {
    }

    public class ExternalBehaviorDeletedEventData : EventDataBase
    {
        public IExternalProcessDefinition ExternalBehavior { get; set; }

        public ExternalBehaviorDeletedEventData(IExternalProcessDefinition externalBehavior)
        {
            ExternalBehavior = externalBehavior;
        }
    }
}
