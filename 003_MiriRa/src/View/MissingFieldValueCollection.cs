/*
 * Keeps field values for a view element whose definition is missing, and creates an entry on
 * demand for any field name that is asked for.
 */
using System.Runtime.CompilerServices;

namespace MiriRa.View
{
    public class MissingFieldValueCollection : FieldValueCollection
    {
        private readonly MissingViewElementDefinition missingViewElementDefinition;

        public MissingFieldValueCollection(MissingViewElementDefinition missingViewElementDefinition)
            : base(missingViewElementDefinition.LocalDisplayFieldDetails)
        {
            this.missingViewElementDefinition = missingViewElementDefinition;
        }

        public override FieldPropertyValueCollection this[string fieldName]
        {
            get
            {
                FieldPropertyValueCollection propertyValueCollection;
                // An unknown field name gets a new collection built from TryCreateDisplayField,
                // which is stored so later reads return that same instance. As a result the getter
                // never returns a missing entry.
                if (!FieldDataMapping.TryGetValue(fieldName, out propertyValueCollection))
                {
                    var displayField = missingViewElementDefinition.TryCreateDisplayField(fieldName);
                    propertyValueCollection = new FieldPropertyValueCollection(fieldName, displayField);
                    FieldDataMapping[fieldName] = propertyValueCollection;
                }

                return propertyValueCollection;
            }
            set { base[fieldName] = value; }
        }
    }
}
