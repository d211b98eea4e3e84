/*
 * Internal taskbar progress states whose nonzero values are distinct powers of two.
 */
namespace EvneVex.BundleApplicationFramework
{
    internal enum TaskbarProgressState
    {
        NoProgress = 0,

        Indeterminate = 1,

        Normal = 2,

        Error = 4,

        Paused = 8,
    }
}
