namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Specifies how filtering is applied to descendant items.
    /// </summary>
    public enum FilterDescendantBehavior
    {
        /// <summary>
        /// Descendants are not filtered upon matching their parent.
        /// </summary>
        ExcludeDescendantsByDefault,

        /// <summary>
        /// Descendants are filtered upon matching their parent.
        /// </summary>
        IncludeDescendantsByDefault
    }
}
