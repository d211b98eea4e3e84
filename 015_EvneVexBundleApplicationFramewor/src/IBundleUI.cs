/*
 * Contracts a bundle UI implements, together with the factory that builds one from an
 * IBundleApplication. The members fall into several groups: loop control
 * (InitializeSynchronizationContext, Run, Stop), per-action initialize, start and progress-start
 * callbacks, and progress and package notifications. The rest are completion, error, source and
 * prompt callbacks whose return values answer the caller.
 */
using System;
using System.Threading;

namespace EvneVex.BundleApplicationFramework
{
    public interface IBundleUI
    {
        IntPtr WindowHandle { get; }
        /// <summary>
        /// UILessBundleUIBase in this program shows the expected order: the context is created
        /// here, bound to the calling thread, and Run then pumps it until Stop is called.
        /// </summary>
        SynchronizationContext InitializeSynchronizationContext();
        void Run();
        void Stop();

        bool PromptCancel();
        bool OnConditionFailure(BundleCondition condition, string message);
        void OnInitializeHelp();
        void OnInitializeLayout();
        void OnInitializeInstall(bool fullUI);
        void OnInitializeModify(bool fullUI);
        void OnInitializeRepair(bool fullUI);
        void OnInitializeUninstall(bool fullUI);

        bool UpdateCheckAllowed(string updateLocation);
        bool OnUpdateAvailable(string updateLocation, string title);
        bool OnDowngradeAllowed(string bundleId, bool perMachine);
        /// <summary>
        /// Unlike the bool-returning checks, this callback answers with a BundleSameVersionAction,
        /// choosing between side-by-side install and upgrade.
        /// </summary>
        BundleSameVersionAction OnSameVersionInstalled(string bundleId, string bundleTag, bool perMachine, Version version);

        bool OnStartHelp(bool fullUI);
        bool OnStartLayout(bool fullUI);
        bool OnStartInstall(bool fullUI);
        bool OnStartModify(bool fullUI);
        bool OnStartRepair(bool fullUI);
        bool OnStartUninstall(bool fullUI);
        bool OnStartUpdateReplace(bool fullUI);
        void OnStartProgressLayout(bool showUI);
        void OnStartProgressInstall(bool showUI);
        void OnStartProgressModify(bool showUI);
        void OnStartProgressRepair(bool showUI);
        void OnStartProgressUninstall(bool showUI);
        void OnStartProgressUpdateReplace(bool showUI);
        void OnProgress(BundleOverallProgress progress);
        void OnPackageProgress(BundlePackageProgress packageProgress);
        void OnPackageComplete(BundlePackage package, BundleProgressAction action, int errorCode);
        bool OnResolveSource(string packageOrContainerId, string payloadId, string localSource, string downloadSource, BundleResolveSourceLocation locations);
        void OnCompleteCancel(bool restartRequired, bool fullUI);
        void OnCompleteFailure(bool restartRequired, int errorCode, bool fullUI);
        void OnCompleteSuccess(bool restartRequired, bool fullUI);
        bool OnForceReboot(int status, bool fullUI);
        /// <summary>
        /// The nullable result lets an implementation return null instead of picking a
        /// BundleResult, and recommendation is passed in for it to consult.
        /// </summary>
        BundleResult? OnError(BundleErrorType type, string packageId, int code, string message, int uIHint, BundleResult recommendation);
        BundleResult? OnMsiMessage(BundlePackage package, BundleInstallMessage messageType, string message, int displayParameters, string[] data, bool fullUI);
    }

    public interface IBundleUIFactory
    {
        /// <summary>
        /// Takes the application as an argument so the created UI has it for calls back into the
        /// bundle.
        /// </summary>
        IBundleUI CreateBundleUI(IBundleApplication bundleApplication);
    }
}
