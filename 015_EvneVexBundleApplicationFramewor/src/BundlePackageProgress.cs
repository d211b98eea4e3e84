/*
 * Per-package progress report handed to UI code, combining the package, its apply phase and action
 * with cache, execute and overall percentages; only this assembly sets the values.
 */
using System;

namespace EvneVex.BundleApplicationFramework
{
    public class BundlePackageProgress
    {
        public BundlePackage Package { get; internal set; }

        public BundleApplyPhase Phase { get; internal set; }

        public BundleProgressAction Action { get; internal set; }

        public int CachePercentage { get; internal set; }

        public int ExecutePercentage { get; internal set; }

        public int OverallPercentage { get; internal set; }

        public bool RestartRequired { get; internal set; }

        public bool ShowUI { get; internal set; }
    }
}
