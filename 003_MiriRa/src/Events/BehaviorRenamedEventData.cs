/*
 * Carries a renamed behavior property together with its name before and after the rename; the
 * constructor fills all three, and each remains publicly settable.
 */
using Renravel.Common.Events;
using MiriRa.Entity;

namespace MiriRa.Events
{
    public class BehaviorRenamedEventData : EventDataBase
    {
        public ProcessEntityDefinitionProperty Behavior { get; set; }
        public string OldName { get; set; }
        public string NewName { get; set; }

        public BehaviorRenamedEventData(ProcessEntityDefinitionProperty behavior, string oldName, string newName)
        {
            Behavior = behavior;
            OldName = oldName;
            NewName = newName;
        }
    }
}
