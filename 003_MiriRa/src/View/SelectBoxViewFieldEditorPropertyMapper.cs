/*
 * Maps a select box field's stored string back to one of the field's configured options, leaving
 * all other mapping behaviour to the base class.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;


namespace MiriRa.View
{
    [UsedImplicitly]
    public class SelectBoxViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string FIELD_PROPERTY_NAME = "Text";

        public override object DeserializePropertyValue(string propertyName,
                                                        string stringValue,
                                                        ViewElementDisplayField displayField,
                                                        FieldPropertyValueCollection fieldPropertyValueCollection)
        {
            try
            {
                // The propertyName is not checked; the first option whose Value equals the string
                // is returned as the option object itself, or null when none matches.
                return displayField.ViewElementDisplayFieldOptions.FirstOrDefault(option => option.Value == stringValue);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing property value [{1}] for property [{0}]", propertyName, stringValue);
                throw;
            }
        }
    }
}
