/*
 * Picks where text trimming happens: center, right side, or none.
 */
namespace Renravel.Infrastructure.Utility
{
    public enum TextTrimmingLocationType
    {
        Center,
        Right,
        None,
    }
}
