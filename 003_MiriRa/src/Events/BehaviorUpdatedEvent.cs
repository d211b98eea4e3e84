/*
 * Pairs a self-typed composite event with a data class holding one updated behavior, an
 * IProcessDefinition set in the constructor and replaceable afterwards.
 */
using Renravel.Common.Events;
using MiriRa.Process;

namespace MiriRa.Events
{
    public class BehaviorUpdatedEvent : CompositeEventBase<BehaviorUpdatedEvent, BehaviorUpdatedEventData>
    {
    }

    public class BehaviorUpdatedEventData : EventDataBase
    {
        public IProcessDefinition Behavior { get; set; }

        public BehaviorUpdatedEventData(IProcessDefinition behavior)
        {
            Behavior = behavior;
        } 
    }
}
