/*
 * Pairs a self-typed composite event with data holding an entity definition before and after a
 * save, so subscribers can compare the two states.
 */
using Renravel.Common.Events;
using MiriRa.Entity;

namespace MiriRa.Events
{
    public class EntitySavedEvent : CompositeEventBase<EntitySavedEvent, EntitySavedEventData>
    {
    }

    public class EntitySavedEventData : EventDataBase
    {
		public IEntityDefinition OldValue { get; set; } 

        public IEntityDefinition NewValue { get; set; } 

        public EntitySavedEventData(IEntityDefinition oldValue, IEntityDefinition newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
