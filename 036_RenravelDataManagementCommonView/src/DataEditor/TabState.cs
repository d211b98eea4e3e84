namespace Renravel.DataManagement.Common.View.DataEditor
{
    /// <summary>
    /// How focus last moved between the data grid's cells: by the Tab key, by the mouse, or neither.
    /// </summary>
    internal enum TabState
    {
        None,
        Keyboard,
        Mouse
    }
}
