/*
 * Pairs this event with TypeDefinitionChangedEventData as its payload, adding no members.
 */
using Renravel.Common.Events;
using MiriRa.TypeDefinition;

namespace MiriRa.Events
{
    public class TypeDefinitionChangedEvent : CompositeEventBase<TypeDefinitionChangedEvent, TypeDefinitionChangedEventData>
    {
    }
}
