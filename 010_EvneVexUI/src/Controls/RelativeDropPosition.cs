/*
 * Gives where a drop lands relative to a target item; None is 0 and therefore the default.
 */
namespace EvneVex.UI.Controls
{
    public enum RelativeDropPosition
    {
        None,
        Before,
        After,
        Center
    }
}
