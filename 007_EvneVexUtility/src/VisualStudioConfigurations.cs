/*
 * Build configuration names kept as constants: Debug and Release.
 */
namespace EvneVex.Utility
{
    public static class VisualStudioConfigurations
    {
        public const string Debug = "Debug";
        public const string Release = "Release";
    }
}
