/*
 * Records one destructive change to an entity property as a DestructiveChangeType, the property
 * before and after the change, and an optional description. Each longer constructor chains to the
 * shorter one first, so the type is always set before the other fields.
 */
using MiriRa.Entity;

namespace MiriRa.Data
{
    public class DestructiveChange
    {
        public EntityDefinitionProperty OriginalProperty { get; set; }
        public EntityDefinitionProperty ModifiedProperty { get; set; }
        public DestructiveChangeType DestructiveChangeType { get; set; }
        public string Description { get; set; }

        public DestructiveChange(DestructiveChangeType destructiveChangeType)
        {
            this.DestructiveChangeType = destructiveChangeType;
        }

        /// <summary>
        /// Properties that no overload receives stay null; the type-only overload leaves both
        /// properties and Description null.
        /// </summary>
        public DestructiveChange(DestructiveChangeType destructiveChangeType, EntityDefinitionProperty originalProperty, EntityDefinitionProperty modifiedProperty) : this(destructiveChangeType)
        {
            this.OriginalProperty = originalProperty;
            this.ModifiedProperty = modifiedProperty;
        }

        public DestructiveChange(DestructiveChangeType destructiveChangeType, EntityDefinitionProperty originalProperty, EntityDefinitionProperty modifiedProperty, string description) : this(destructiveChangeType, originalProperty, modifiedProperty)
        {
            this.Description = description;
        }
    }
}
