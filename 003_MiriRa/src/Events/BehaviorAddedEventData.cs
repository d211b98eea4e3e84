/*
 * Event payload holding the process definition of an added behavior; the constructor sets it and
 * it stays publicly settable.
 */
using Renravel.Common.Events;
using MiriRa.Process;

namespace MiriRa.Events
{
    public class BehaviorAddedEventData : EventDataBase
    {
        /// <summary>
        /// The new behavior
        /// </summary>
        public IProcessDefinition Behavior { get; set; }

        public BehaviorAddedEventData(IProcessDefinition behavior)
        {
            Behavior = behavior;
        }
    }
}
