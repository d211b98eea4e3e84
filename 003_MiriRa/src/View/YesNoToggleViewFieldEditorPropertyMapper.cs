/*
 * Serializes boolean field values as "Yes" or "No" and passes every other value to the base
 * mapper's string conversion.
 */
using System;
using Renravel.Common.Attribute;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class YesNoToggleViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string FIELD_PROPERTY_NAME = "Text";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string SerializePropertyValue(string propertyName, object objectValue)
        {
            try
            {
            {
                // Only a boxed bool is matched, so true gives "Yes" and false gives "No". A null
                // or any other type falls through, and null becomes an empty string.
                if (objectValue is bool)
                {
                    return ((bool) objectValue) ? "Yes" : "No";
                }

                return base.SerializePropertyValue(propertyName, objectValue);
            }
            }
            catch (Exception e)
            {
                Renravel.Common.ExceptionLogger.LogException(e, "serializing property value [{1}] for property [{0}]", propertyName, objectValue);
                throw;
            }
        }
    }
}
