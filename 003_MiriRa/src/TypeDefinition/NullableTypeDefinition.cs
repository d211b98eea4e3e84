/*
 * Wraps a type definition as its nullable form. The constructor takes the namespace from the
 * wrapped type and builds the id from it, and InnerTypeDefinition exposes the wrapped type.
 * HasMembers, Methods and Variables read through to the inner type. Methods and Variables fall
 * back to empty sequences when the inner type is not an IComplexTypeDefinition. Classification is
 * fixed as BuiltIn with NullableWrapper, and initialization as NoProperties.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;

namespace MiriRa.TypeDefinition
{
    public class NullableTypeDefinition : ComplexTypeDefinition, INullableItemTypeDefinitionContainer
    {
        private INullableTypeWrappable m_NullableItemTypeDefinition;

        /// <summary>
        /// The nullable form of <paramref name="nullableItemTypeDefinition"/>; its id is the compound of "Nullable"
        /// and the item type's id, as TypeDefinitionService.FindById reads it.
        /// </summary>
        public NullableTypeDefinition(INullableTypeWrappable nullableItemTypeDefinition)
            : base(COMPOUND_ID_KEY_NULLABLE, nullableItemTypeDefinition?.Namespace, CompoundIdentifier.CreateKeyed(COMPOUND_ID_KEY_NULLABLE, nullableItemTypeDefinition?.Id))
        {
            // A null item type passes the constructor's null-conditional reads. The setter's
            // equality check is then already true, so no events are raised.
            NullableItemTypeDefinition = nullableItemTypeDefinition;
        }

        public virtual INullableTypeWrappable NullableItemTypeDefinition
        {
            get { return m_NullableItemTypeDefinition; }
            private set
            {
                if (Equals(m_NullableItemTypeDefinition, value)) { return; }
                m_NullableItemTypeDefinition = value;
                // Both names are raised because InnerTypeDefinition returns this same value.
                OnPropertyChanged(PropertyNames.InnerTypeDefinition);
                OnPropertyChanged(PropertyNames.NullableItemTypeDefinition);
            }
        }

        public override TypeInitializationMode TypeInitializationMode { get { return TypeInitializationMode.NoProperties; } }
        public override TypeDefinitionClassification Classification { get { return TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.NullableWrapper; } }
        public override ITypeDefinition InnerTypeDefinition { get { return NullableItemTypeDefinition; } }

        /// <summary>
        /// Unlike Methods and Variables below, this dereferences the inner type directly and throws
        /// if it is null.
        /// </summary>
        public override bool HasMembers { get { return InnerTypeDefinition.HasMembers; } }
        public override IEnumerable<IMethodDefinition> Methods { get { return (InnerTypeDefinition as IComplexTypeDefinition)?.Methods ?? Enumerable.Empty<IMethodDefinition>(); } }
        public override IEnumerable<IVariableDefinition> Variables { get { return (InnerTypeDefinition as IComplexTypeDefinition)?.Variables ?? Enumerable.Empty<IVariableDefinition>(); } }
    }
}
