/*
 * Solution platform name constants, including the spaced Mixed Platforms value.
 */
namespace EvneVex.Utility
{
    public static class VisualStudioSolutionPlatforms
    {
        public const string MixedPlatforms = "Mixed Platforms";
        public const string x86 = "x86";
        public const string x64 = "x64";
    }
}
