/*
 * Pairs a model with one of its entity properties and the default value it gives that property;
 * the owner and the property are fixed once built, while the value string can be reassigned.
 */
using System;
using Renravel.Common;
using MiriRa.Common;

namespace MiriRa.Entity
{
    /// <summary>
    /// The default value a model gives one of its entity properties.
    /// </summary>
    public class EntityDefinitionPropertyDefaultValue : ICloneable
    {
        public IModelDefinition Owner { get; }

        public EntityDefinitionProperty Property { get; }

        public string DefaultValue { get; set; }

        public EntityDefinitionPropertyDefaultValue(IModelDefinition owner, EntityDefinitionProperty property, string defaultValue)
        {
            Owner = owner;
            Property = property;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// The copy shares the same Owner and Property objects, so only its DefaultValue can change
        /// apart from this one.
        /// </summary>
        public object Clone()
        {
            return new EntityDefinitionPropertyDefaultValue(Owner, Property, DefaultValue);
        }

        /// <summary>
        /// A null Property gives "PropertyName: , DefaultValue: …" instead of throwing.
        /// </summary>
        public override string ToString()
        {
            return $"PropertyName: {Property?.Name}, DefaultValue: {DefaultValue}";
        }
    }
}
