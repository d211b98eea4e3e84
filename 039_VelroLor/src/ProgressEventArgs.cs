/*
 * Holds cache, execute and overall progress figures for one event; the wizard view model copies
 * OverallProgress onto the progress page.
 */
using System;

namespace VelroLor
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int cacheProgress, int executeProgress, int overallProgress)
        {
            CacheProgress = cacheProgress;
            ExecuteProgress = executeProgress;
            OverallProgress = overallProgress;
        }

        public int CacheProgress { get; }
        public int ExecuteProgress { get; }
        public int OverallProgress { get; }
    }
}
