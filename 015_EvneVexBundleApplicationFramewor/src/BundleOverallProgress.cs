/*
 * Read-only snapshot of overall bundle progress for UI code; only this assembly can set its
 * percentages and flags.
 */
namespace EvneVex.BundleApplicationFramework
{
    public class BundleOverallProgress
    {
        public int CachePercentage { get; internal set; }

        public int ExecutePercentage { get; internal set; }

        public int OverallPercentage { get; internal set; }

        public bool RestartRequired { get; internal set; }

        public bool ShowUI { get; internal set; }
    }
}
