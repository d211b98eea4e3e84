/*
 * Two values for where an icon is aligned: left or right.
 */
namespace EvneVex.UI.Controls
{
    public enum IconAlignment
    {
        Left,
        Right
    }
}
