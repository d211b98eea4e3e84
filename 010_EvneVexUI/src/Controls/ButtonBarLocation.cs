namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Enumerates location and orientation possibilities for <see cref="ButtonBar">ButtonBars</see>
    /// within WPF Layouts.
    /// </summary>
    public enum ButtonBarLocation
    {
        /// <summary>
        /// The name encodes both the corner and the orientation. Each corner appears once as
        /// Horizontal and once as Vertical.
        /// </summary>
        TopLeftHorizontal,
        TopLeftVertical,
        TopRightHorizontal,
        TopRightVertical,
        BottomRightHorizontal,
        BottomRightVertical,
        BottomLeftHorizontal,
        BottomLeftVertical
    }
}
