/*
 * Pairs a self-typed composite event with a data class holding the added external process
 * definition, set in the constructor and publicly settable afterwards.
 */
using Renravel.Common.Events;
using MiriRa.ExternalService;

namespace MiriRa.Events
{
    public class ExternalBehaviorAddedEvent : CompositeEventBase<ExternalBehaviorAddedEvent, ExternalBehaviorAddedEventData>
    {
    }

    public class ExternalBehaviorAddedEventData : EventDataBase
    {
        public IExternalProcessDefinition ExternalBehavior { get; set; } 

        public ExternalBehaviorAddedEventData(IExternalProcessDefinition externalBehavior)
        {
            ExternalBehavior = externalBehavior;
        }
    }
}
