namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing the mask chooser view field editor property mapping between a field and property.
    /// </summary>
    public class MaskChooserViewFieldEditorPropertyMapper
        : ViewFieldEditorPropertyMapperBase
    {
        #region Public Constants

        /// Defines the mask chooser control multi-block text editor property name.
        public const string FIELD_PROPERTY_NAME = "Text";

        #endregion
    }
}
