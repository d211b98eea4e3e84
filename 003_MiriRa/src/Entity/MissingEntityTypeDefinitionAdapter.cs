/*
 * Behaves like the entity adapter but adds the Missing flag to whatever the base reports; an
 * entity with supported enumeration entries, for example, reports Entity,
 * SupportsUiListConversion, EnumEntryProvider and Missing.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    public class MissingEntityTypeDefinitionAdapter : EntityTypeDefinitionAdapter
    {
        public override TypeDefinitionClassification Classification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.Classification | TypeDefinitionClassification.Missing; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissingEntityTypeDefinitionAdapter(Identifier entityId, IOperatingContext operatingContext)
            : base(entityId, operatingContext) { }
    }
}
