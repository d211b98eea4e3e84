/*
 * Payload for a deleted behavior: it wraps the removed process definition passed in through the
 * constructor.
 */
using Renravel.Common.Events;
using MiriRa.Process;

namespace MiriRa.Events
{
    public class BehaviorDeletedEventData : EventDataBase
    {
        public IProcessDefinition Behavior { get; set; }

        public BehaviorDeletedEventData(IProcessDefinition behavior)
        {
            Behavior = behavior;
        }
    }
}
