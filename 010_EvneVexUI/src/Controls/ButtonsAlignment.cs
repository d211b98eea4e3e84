namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Describes whether a group of buttons should be
    /// aligned to the left or to the right.
    /// </summary>
    public enum ButtonsAlignment
    {
        /// <summary>
        /// Horizontally align the buttons to the left inside
        /// of a <see cref="EvneVex.UI.Controls.ButtonBar"/>.
        /// </summary>
        Left,
        /// <summary>
        /// Horizontally align the buttons to the right inside
        /// of a <see cref="EvneVex.UI.Controls.ButtonBar"/>.
        /// </summary>
        Right,
    }
}
