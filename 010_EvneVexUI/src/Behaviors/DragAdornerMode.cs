namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Enumerates the ways in which a drag adorner may be handled.
    /// </summary>
    public enum DragAdornerMode
    {
        /// <summary>
        /// Don't show an adorner during the <see cref="DragDropBehavior.BeforeDragVisualization"/> event.
        /// Useful if you want to control the adorner's position yourself.
        /// </summary>
        None,

        /// <summary>
        /// Indicates that your application should just use whatever adorner
        /// is provided by <see cref="DragDropBehavior"/>.
        /// </summary>
        Default,

        /// <summary>
        /// Indicates that your application will supply a custom adorner. Use this option
        /// if you want more control over the look of the adorner. You must then supply
        /// your own adorner to the <see cref="DragDropBehavior"/> instance by either calling
        /// SupplyCustomAdorner() or SetCustomAdornerElement().
        /// </summary>
        Custom,
    }
}
