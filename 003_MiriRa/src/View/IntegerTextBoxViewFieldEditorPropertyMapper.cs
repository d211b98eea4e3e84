namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing a integer text box control view field editor property mapping between a field and property.
    /// </summary>
    public class IntegerTextBoxViewFieldEditorPropertyMapper
        : TextBoxViewFieldEditorPropertyMapper
    {
    }
}
