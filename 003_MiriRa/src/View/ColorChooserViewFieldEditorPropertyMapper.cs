using Renravel.Common.Attribute;

namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing a color chooser control view field editor property mapping between a field and property.
    /// </summary>
    [UsedImplicitly]
    public class ColorChooserViewFieldEditorPropertyMapper
        : ViewFieldEditorPropertyMapperBase
    {
        #region Public Constants

        /// Defines the color chooser control multi-block text editor property name.
        public const string FIELD_PROPERTY_NAME = "Text";

        #endregion
    }
}
