/*
 * Converts a type chooser field's TypeId property between the stored identifier string and the
 * type definition it names, looked up through TypeDefinitionService. Any other property maps to
 * null in both directions. Deserializing parses and resolves the id, and serializing writes the
 * definition's Id back as text, so the two form a round trip for known types.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class TypeChooserViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string SELECTED_TYPE_PROPERTY_NAME = "TypeId";
        public const string EDITOR_PARAMETER_AVAILABLE_TYPE_FILTER = "AvailableTypes";

        public override object DeserializePropertyValue(string propertyName,
                                                        string stringValue,
                                                        ViewElementDisplayField displayField,
                                                        FieldPropertyValueCollection fieldPropertyValueCollection)
        {
            try
            {
                object value = null;

                // Only TypeId with a non-empty string is parsed and looked up; every other case
                // returns null.
                if (propertyName == SELECTED_TYPE_PROPERTY_NAME && stringValue.IsNotEmpty())
                {
                    Identifier id = Identifier.Parse(stringValue);
                    value = TypeDefinitionService.Current.FindById(id);
                }

                return value;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing property value [{1}] for property [{0}]", propertyName, stringValue);
                throw;
            }
        }

        public override string SerializePropertyValue(string propertyName,
                                                      object objectValue)
        {
            try
            {
                if (SELECTED_TYPE_PROPERTY_NAME == propertyName)
                {
                    ITypeDefinition typeDefinition = objectValue as ITypeDefinition;

                    // Anything not implementing ITypeDefinition, including null, serializes to
                    // null; otherwise the Id's string form is stored.
                    return typeDefinition != null ? Convert.ToString(typeDefinition.Id) : null;
                }

                return null;
            }
            catch (Exception exception)
            {
                // Logged without the property name or value, then rethrown.
                ExceptionLogger.LogException(exception, "serializing property value");
                throw;
            }
        }
    }
}
