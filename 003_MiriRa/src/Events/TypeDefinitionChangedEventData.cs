/*
 * Pairs the affected ITypeDefinition with a TypeDefinitionChangeType, both assigned only in the
 * constructor. The type definition property has no setter, so nothing can reassign it after
 * construction.
 */
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;

namespace MiriRa.Events
{
    public class TypeDefinitionChangedEventData : EventDataBase
    {
        /// <summary>
        /// Gets the TypeDefinition instance associated with the change.
        /// </summary>
        public ITypeDefinition TypeDefinition { get; }

        /// <summary>
        /// The private setter would allow changes inside this class, but no code here makes one
        /// after construction.
        /// </summary>
        public TypeDefinitionChangeType TypeDefinitionChangeType { get; private set; }

        public TypeDefinitionChangedEventData(ITypeDefinition typeDefinition, TypeDefinitionChangeType typeDefinitionChangeType)
        {
            TypeDefinitionChangeType = typeDefinitionChangeType;
            TypeDefinition = typeDefinition;
        }
    }
}
