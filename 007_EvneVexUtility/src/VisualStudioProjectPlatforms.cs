/*
 * Project platform name constants; the AnyCPU value contains a space.
 */
namespace EvneVex.Utility
{
    public static class VisualStudioProjectPlatforms
    {
        public const string AnyCPU = "Any CPU";
        public const string x86 = "x86";
        public const string x64 = "x64";
    }
}
