/*
 * Base class for bundle user interfaces that gives every callback it declares a do-nothing
 * default, so a subclass overrides only what it needs plus the three abstract members. Boolean
 * hooks default to false and nullable result hooks to null, while PromptCancel defaults to true.
 * Each OnComplete hook calls Stop by default, so an override that still wants the UI to close must
 * call Stop or the base method.
 */
using System;
using System.Threading;

namespace EvneVex.BundleApplicationFramework
{
    public abstract class BundleUIBase : IBundleUI
    {
        public virtual bool PromptCancel() => true;

        /// <summary>
        /// Zero until a subclass assigns it, since only derived classes can set it.
        /// </summary>
        public nint WindowHandle { get; protected set; }

        public virtual bool OnConditionFailure(BundleCondition condition, string message) => false;

        public virtual void OnInitializeHelp() { }

        public virtual void OnInitializeInstall(bool fullUI) { }

        public virtual void OnInitializeLayout() { }

        public virtual void OnInitializeModify(bool fullUI) { }

        public virtual void OnInitializeRepair(bool fullUI) { }

        public virtual void OnInitializeUninstall(bool fullUI) { }

        public virtual bool OnDowngradeAllowed(string bundleId, bool perMachine) => false;

        /// <summary>
        /// Unknown is returned when no subclass decides how to treat an installed bundle of the
        /// same version.
        /// </summary>
        public virtual BundleSameVersionAction OnSameVersionInstalled(string bundleId, string bundleTag, bool perMachine, Version version) => BundleSameVersionAction.Unknown;

        public virtual bool OnStartHelp(bool fullUI) => false;

        public virtual bool OnStartInstall(bool fullUI) => false;

        public virtual bool OnStartLayout(bool fullUI) => false;

        public virtual bool OnStartModify(bool fullUI) => false;

        public virtual bool OnStartRepair(bool fullUI) => false;

        public virtual bool OnStartUninstall(bool fullUI) => false;

        public virtual bool OnStartUpdateReplace(bool fullUI) => false;

        /// <summary>
        /// The progress start hooks return nothing, unlike the OnStart hooks above, which default
        /// to false.
        /// </summary>
        public virtual void OnStartProgressInstall(bool showUI) { }

        public virtual void OnStartProgressLayout(bool showUI) { }

        public virtual void OnStartProgressModify(bool showUI) { }

        public virtual void OnStartProgressRepair(bool showUI) { }

        public virtual void OnStartProgressUninstall(bool showUI) { }

        public virtual void OnStartProgressUpdateReplace(bool showUI) { }

        public virtual void OnProgress(BundleOverallProgress progress) { }

        public virtual void OnPackageProgress(BundlePackageProgress packageProgress) { }

        public virtual void OnPackageComplete(BundlePackage package, BundleProgressAction action, int errorCode) { }

        /// <summary>
        /// The locations object is passed in for an override to fill; the base returns false and
        /// leaves it untouched.
        /// </summary>
        public virtual bool OnResolveSource(string packageOrContainerId, string payloadId, string localSource, string downloadSource, BundleResolveSourceLocation locations) => false;

        public virtual bool UpdateCheckAllowed(string updateLocation) => false;

        public virtual bool OnUpdateAvailable(string updateLocation, string title) => false;

        /// <summary>
        /// Stop is abstract, so these defaults run whatever shutdown the concrete UI implements.
        /// </summary>
        public virtual void OnCompleteCancel(bool restartRequired, bool fullUI) => this.Stop();

        public virtual void OnCompleteFailure(bool restartRequired, int errorCode, bool fullUI) => this.Stop();

        public virtual void OnCompleteSuccess(bool restartRequired, bool fullUI) => this.Stop();

        public virtual bool OnForceReboot(int status, bool fullUI) => false;

        /// <summary>
        /// Null means this base supplies no BundleResult at all, which is distinct from returning
        /// the member BundleResult.None.
        /// </summary>
        public virtual BundleResult? OnError(BundleErrorType type, string packageId, int code, string message, int uIHint, BundleResult recommendation) => null;

        public virtual BundleResult? OnMsiMessage(BundlePackage package, BundleInstallMessage messageType, string message, int displayParameters, string[] data, bool fullUI) => null;

        /// <summary>
        /// Returns the synchronization context for the UI this IBundleUI is running in. 
        /// </summary>
        public abstract SynchronizationContext InitializeSynchronizationContext();

        public abstract void Run();

        public abstract void Stop();
    }
}
