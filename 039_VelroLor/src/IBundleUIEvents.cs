using System;

namespace VelroLor
{
    public interface IBundleUIEvents
    {
        /// <summary>
        /// Each start event below marks which action the wizard is running; the Burn completion
        /// events follow.
        /// </summary>
        event EventHandler InstallStarted;

        event EventHandler MaintenanceStarted;

        event EventHandler RepairStarted;

        event EventHandler UninstallStarted;

        /// <summary>
        /// Raised repeatedly during a run with progress data, unlike the one-shot events around it.
        /// </summary>
        event EventHandler<ProgressEventArgs> Progress;


        /// <summary>
        /// Raised after Burn installation begins for a package.
        /// </summary>
        event EventHandler<PackageBeginEventArgs> PackageBegin;

        /// <summary>
        /// Raised when Burn installation has completed due to user cancellation.
        /// </summary>
        event EventHandler<CompleteEventArgs> Canceled;

        /// <summary>
        /// Raised when Burn installation has completed due to a failure.
        /// </summary>
        event EventHandler<FailureCompleteEventArgs> Failed;

        /// <summary>
        /// Raised when Burn installation has completed successfully.
        /// </summary>
        event EventHandler<CompleteEventArgs> Succeeded;
    }
}
