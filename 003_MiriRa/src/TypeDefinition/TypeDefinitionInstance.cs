using System;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

namespace MiriRa.TypeDefinition
{
    /// <summary> Instantiation of a variable with a given type. </summary>
    public class TypeDefinitionInstance
    {
        private TypeDefinitionInstancePropertyValueCollection m_propertyValues;
        private string m_value;

        /// <summary>
        /// Set only in the constructor. Whether the instance is simple or complex follows
        /// HasMembers on this type.
        /// </summary>
        public ITypeDefinition TypeDefinition { get; private set; }

        /// <summary> Determines if this instance is a complex type. </summary>
        public bool IsComplex => TypeDefinition.HasMembers;

        /// <summary>  The current instance value for a simple-type instance. </summary>
        public string Value
        {
            get => m_value;
            set
            {
                Guard.State(TypeDefinition.HasMembers, "Cannot set the Value property for a type that has members.");
                m_value = value;
            }
        }

        /// <summary> Determines if empty text is valid. </summary>
        public bool AllowsEmptyText { get; set; }

        /// <summary> Determines whether or not the variable is required. </summary>
        public bool IsRequired { get; set; }
        
        /// <summary> Determines whether or not the variable is ignored when previewing values. </summary>
        public bool IsIgnoredOnPreview { get; set; }

        /// <summary>  Property value collection for a complex-type instance. </summary>
        [CanBeNull]
        public TypeDefinitionInstancePropertyValueCollection PropertyValues 
        { 
            // The collection always exists, but it is exposed only for types with members. Simple
            // types see null.
            get => TypeDefinition.HasMembers ? m_propertyValues : null;
            private set => m_propertyValues = value;
        }

        /// <summary>  Determines whether the instantiated type has a value. </summary>
        public bool HasValue
        {
            get
            {
                if(!IsComplex)
                {
                    // Simple value: any non-empty text counts as set. An empty string counts only
                    // when AllowsEmptyText is true. Null never counts.
                    return Value.IsNotEmpty() || (Value != null && AllowsEmptyText);
                }

                // Complex value: set when at least one child is set, checked recursively. An empty
                // collection gives false.
                return PropertyValues.Any(entry => entry.Value.HasValue);
            }
        }

        public TypeDefinitionInstance(ITypeDefinition typeDefinition)
        {
            TypeDefinition = typeDefinition;
            // Created for every instance, so a complex type starts with an empty, non-null
            // collection.
            PropertyValues = new TypeDefinitionInstancePropertyValueCollection();
        }

        public override string ToString()
        {
            return $"TypeDefinition: {TypeDefinition}, Value: {Value}, PropertyValues: {PropertyValues}";
        }
    }
}
