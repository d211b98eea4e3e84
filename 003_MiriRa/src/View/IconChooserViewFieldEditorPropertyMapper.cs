using Renravel.Common.Attribute;

namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing an icon chooser control view field editor property mapping between a field and property.
    /// </summary>
    [UsedImplicitly]
    public class IconChooserViewFieldEditorPropertyMapper
        : ViewFieldEditorPropertyMapperBase
    {
        #region Public Constants

        /// Defines the icon chooser control multi-block text editor id property name.
        public const string FIELD_SELECTED_ID_PROPERTY_NAME = "Text";

        /// Defines the icon chooser control multi-block text editor name property name.
        public const string FIELD_SELECTED_NAME_PROPERTY_NAME = "IconName";

        #endregion
    }
}
