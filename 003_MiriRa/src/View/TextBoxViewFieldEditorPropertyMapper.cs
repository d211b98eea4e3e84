/*
 * Adds only the Text property name constant; every mapping method is inherited unchanged from the
 * base class.
 */
using Renravel.Common.Attribute;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class TextBoxViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string FIELD_PROPERTY_NAME = "Text";
    }
}
