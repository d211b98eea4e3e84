namespace EvneVex.UI
{
    /// <summary>
    /// Shared boxed values, so dependency property values are not boxed anew on every set.
    /// </summary>
    internal static class Boxes
    {
        public static readonly object BooleanFalse = false;
        public static readonly object BooleanTrue = true;

        public static object Box(bool value) => value ? BooleanTrue : BooleanFalse;
    }
}
