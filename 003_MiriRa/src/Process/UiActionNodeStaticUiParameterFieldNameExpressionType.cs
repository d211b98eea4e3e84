namespace MiriRa.Process
{
    /// <summary>
    /// The editors of the static UI parameters of a UI action node; the name is the editor type the parameter
    /// carries.
    /// </summary>
    public enum UiActionNodeStaticUiParameterFieldNameExpressionType
    {
        IconChooser,
        ViewChooser,
        ResourceChooser,
        SelectBox
    }
}
