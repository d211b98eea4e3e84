using Renravel.Common.Attribute;

namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing a hidden control view field editor mapping property between a field and property.
    /// </summary>
    [UsedImplicitly]
    public class HiddenViewFieldEditorPropertyMapper
        : ViewFieldEditorPropertyMapperBase
    {
        /// <summary>
        /// Fields mapped by this editor report themselves as not displayed; the rest of the mapping
        /// behaviour comes from the base class.
        /// </summary>
        protected override bool IsDisplayed => false;
    }
}
