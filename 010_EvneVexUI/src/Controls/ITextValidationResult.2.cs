namespace EvneVex.UI.Controls
{
    public enum IconAlignment
    {
        Left,
        Right
    }

    /// <summary>
    /// Where a drop lands relative to the target item; None means no drop position.
    /// </summary>
    public enum RelativeDropPosition
    {
        None,
        Before,
        After,
        Center
    }
}
