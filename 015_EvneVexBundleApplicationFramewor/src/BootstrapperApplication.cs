/*
 * Hosts the WiX Burn engine callbacks for a bundle and forwards them to a loaded bundle UI.
 * OnStartup runs Run on its own STA thread. Run builds state from the bundle data, loads the UI,
 * hands it to the shared BundleApplication object and then blocks in the UI loop; OnShutdown joins
 * that thread. Engine callbacks arrive in detect, plan and apply order: detect picks the plan
 * action and records package, feature and related-bundle state, plan applies request-state
 * overrides, and apply tracks cache and execute progress in shared fields and relays progress and
 * errors to the UI. Most callbacks end in a CheckCanceled, CheckFailed or CheckStatus helper,
 * which turns the shared cancel or failure state into the result returned to the engine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates this class (see BootstrapperCore.config).
[assembly: BootstrapperApplicationAttribute(typeof(EvneVex.BundleApplicationFramework.BootstrapperApplication))]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Installer.Tests")]

namespace EvneVex.BundleApplicationFramework
{
    /// <summary>
    /// Keeps per-run state in instance fields that engine callbacks write and that the progress
    /// messages and exit code later read. Most UI calls go through _fgba.SendMessage or
    /// PostMessage. OnError, OnResolveSource and AnyConditionsFailed call _bundleUI directly, and
    /// several methods read its WindowHandle.
    /// </summary>
    internal class BootstrapperApplication : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication
    {
        /// <summary>
        /// Failure code used when a condition fails, when a plan action has no progress screen, and
        /// when the engine hands back Result.Error to CheckStatus.
        /// </summary>
        private const int ErrorInstallFailure = 1603;
        /// <summary>
        /// Used when an uninstall is requested but detect reports the bundle as not installed.
        /// </summary>
        private const int ErrorUnknownProduct = 1605;
        /// <summary>
        /// Set when an upgrade-related bundle needs a downgrade that the UI did not approve.
        /// </summary>
        private const int ErrorProductVersion = 1638;
        /// <summary>
        /// HRESULT form of the user-exit install code; OnApplyComplete treats it the same as
        /// Errors.ERROR_INSTALL_USEREXIT and shows the cancel screen.
        /// </summary>
        private const int HResultInstallUserExit = unchecked((int)0x80070642);

        /// <summary>
        /// Shared application state created in Initialize. It holds the plan action, cancel and
        /// failure state, packages and restart flags, and it dispatches calls to the UI.
        /// </summary>
        private BundleApplication _fgba;
        /// <summary>
        /// Set in Run and stays null if no UI can be loaded; in that case Run quits the engine at
        /// once.
        /// </summary>
        private IBundleUI _bundleUI;
        private SynchronizationContext _syncContext;
        /// <summary>
        /// Parsed in Initialize and evaluated in list order by AnyConditionsFailed once detect has
        /// succeeded.
        /// </summary>
        private List<BundleCondition> _conditions;
        /// <summary>
        /// Per-machine flag from the bundle data, passed to the UI when it is asked about a
        /// downgrade.
        /// </summary>
        private bool _perMachine;
        /// <summary>
        /// Highest update version the user has accepted in this run; null until one is accepted.
        /// </summary>
        private Version _updateVersion;
        /// <summary>
        /// Version of the running bundle, read from the WixBundleVersion variable and compared
        /// against offered updates.
        /// </summary>
        private Version _version;
        /// <summary>
        /// Restart outcome kept by OnApplyComplete; it is None unless a restart is required and
        /// allowed, and Quit maps it to a reboot exit code.
        /// </summary>
        private ApplyRestart _restartResult;
        private Thread _uiThread;
        /// <summary>
        /// Set when update detection fails and cleared at the start of each update-detect pass;
        /// OnDetectComplete uses it to retry detect once.
        /// </summary>
        private bool _updateDetectFailed;
        /// <summary>
        /// Counts update-detect passes. The UI is asked about updates only on the first pass, and a
        /// detect retry happens only while the count is 1.
        /// </summary>
        private int _detectUpdateAttempts;
        /// <summary>
        /// True from OnApplyBegin until near the end of OnApplyComplete; while it is set,
        /// OnSystemShutdown refuses non-critical session ends.
        /// </summary>
        private bool _applying;
        /// <summary>
        /// Completion flags and percentages for the overall progress message. SendProgressMessage
        /// shows a percentage of 100 as 99 until the matching flag is set.
        /// </summary>
        private bool _cacheComplete;
        private bool _executeComplete;
        private int _overallCachePercentage;
        private int _overallExecutePercentage;
        private int _overallProgressPercentage;

        #region BA Loop

        /// <summary>
        /// Runs on the thread started by OnStartup. Initialize must create _fgba before the loader
        /// receives it, and the UI's synchronization context must be handed over with the UI before
        /// later SendMessage calls can reach it. _bundleUI.Run blocks until the UI ends; the final
        /// error code from _fgba then becomes the engine exit code through Quit.
        /// </summary>
        protected override void Run()
        {
            this.Initialize();

            if (!BundleUILoader.TryLoadBundleUI(this._fgba, out this._bundleUI))
            {
                // Without a UI nothing else can drive the run, so the engine quits with success
                // and this thread ends.
                this.Engine.Quit(Errors.ERROR_SUCCESS);
                return;
            }

            this._syncContext = this._bundleUI.InitializeSynchronizationContext();

            this._fgba.SetBundleUI(this._bundleUI, this._syncContext);

            this._bundleUI.Run();

            this.Quit(this._fgba.FinalErrorCode);
        }

        protected override void OnStartup(StartupEventArgs args)
        {
            // The UI loop runs on its own thread so this engine callback returns instead of
            // blocking. The apartment state is set before Start because it cannot be changed once
            // the thread is running.
            this._uiThread = new Thread(this.Run) { Name = "UIThread" };
            this._uiThread.SetApartmentState(ApartmentState.STA);
            this._uiThread.Start();
        }

        protected override void OnShutdown(ShutdownEventArgs args)
        {
            // Waits until Run has returned, so the restart flags read below hold their final
            // values.
            this._uiThread?.Join();

            // Asks the engine to restart only when a restart is both required and allowed;
            // otherwise no restart is requested.
            args.Result = this._fgba.RestartRequired && this._fgba.AllowRestart ? Result.Restart : Result.None;
        }

        protected override void OnSystemShutdown(SystemShutdownEventArgs args)
        {
            // Let Windows end the session if the shutdown is critical or we are not applying.
            if (((args.Reasons & EndSessionReasons.Critical) == EndSessionReasons.Critical)
                || !this._applying)
            {
                args.Result = Result.Ok;
            }
            else
            {
                args.Result = Result.Cancel;
            }
        }

        #region Detect

        /// <summary>
        /// Only turns the shared failure or cancel state into the result.
        /// </summary>
        protected override void OnDetectForwardCompatibleBundle(DetectForwardCompatibleBundleEventArgs args)
        {
            this.CheckStatus(args);
        }

        /// <summary>
        /// Picks the plan action from the command line and the installed state before any package
        /// is detected. Example: an installed bundle launched with Install becomes Modify; a bundle
        /// that is not installed, launched with Repair, becomes Install; a bundle that is not
        /// installed, launched with Uninstall, logs ErrorUnknownProduct and skips the UI initialize
        /// call.
        /// </summary>
        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            var e = Errors.S_OK;

            // Starts from the requested action; the branches below only adjust it.
            this._fgba.PlanAction = Command.Action.ToBundleAction();

            if (args.Installed)
            {
                // If we're being asked to install, skip ahead and modify because we're already installed.
                if (this.Command.Action == LaunchAction.Install)
                {
                    this._fgba.PlanAction = BundleAction.Modify;
                }
            }
            else if (Command.Action == LaunchAction.Modify || Command.Action == LaunchAction.Repair)
            {
                this._fgba.PlanAction = BundleAction.Install;
            }
            else if (Command.Action == LaunchAction.Uninstall)
            {
                e = ErrorUnknownProduct;
                _fgba.LogError(e, "Attempt to uninstall valid only when bundle is installed.");
            }

            if (Errors.Succeeded(e))
            {
                var fullUI = this.Command.Display == Display.Full;
                switch (this._fgba.PlanAction)
                {
                    case BundleAction.Install:
                        this._fgba.SendMessage(_ => this._bundleUI.OnInitializeInstall(fullUI));
                        break;
                    case BundleAction.Modify:
                        this._fgba.SendMessage(_ => this._bundleUI.OnInitializeModify(fullUI));
                        break;
                    case BundleAction.Repair:
                        this._fgba.SendMessage(_ => this._bundleUI.OnInitializeRepair(fullUI));
                        break;
                    case BundleAction.Uninstall:
                        this._fgba.SendMessage(_ => this._bundleUI.OnInitializeUninstall(fullUI));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("action", this._fgba.PlanAction, @"Unsupported bootstrapper action.");
                }
            }

            // CheckFailed gives e to _fgba and sets Error if _fgba reports a failure; otherwise it
            // falls back to the shared cancel check.
            this.CheckFailed(e, args);
        }

        /// <summary>
        /// Decides whether the engine should look for an update. The UI is asked only on the first
        /// pass, with no relation to another bundle, in full display and for a fresh Install; every
        /// other case leaves the result None. The failure flag is reset on each pass, so
        /// OnDetectUpdateComplete records only the latest outcome.
        /// </summary>
        protected override void OnDetectUpdateBegin(DetectUpdateBeginEventArgs args)
        {
            args.Result = Result.None;
            this._updateDetectFailed = false;

            // A second detect pass, such as the retry started from OnDetectComplete, sees 2 here
            // and skips the prompt.
            this._detectUpdateAttempts++;
            if (1 == this._detectUpdateAttempts)
            {
                if (RelationType.None == this.Command.Relation)
                {
                    if (Display.Full == this.Command.Display && BundleAction.Install == this._fgba.PlanAction)
                    {
                        var updateCheck = false;
                        // The lambda writes updateCheck, which is read right after SendMessage
                        // returns, so the answer relies on the callback having run by then. The
                        // same pattern is used for every UI answer in this class.
                        this._fgba.SendMessage(_ => updateCheck = this._bundleUI.UpdateCheckAllowed(args.UpdateLocation));
                        args.Result = updateCheck ? Result.Ok : Result.None;
                    }
                }
            }

            this.CheckCanceled(args);
        }

        /// <summary>
        /// Offers an update only if it is newer than both the running bundle and any update already
        /// accepted. Example: running 1.0 with 1.2 already accepted and a feed entry of 1.1: 1.1 is
        /// not above 1.2, so the UI is not asked and the result stays None.
        /// </summary>
        protected override void OnDetectUpdate(DetectUpdateEventArgs args)
        {
            // By default, don't allow updates to be downloaded.
            args.Result = Result.None;

            if (this._version < args.Version)
            {
                // If there is no version selected by the user or we found a newer one, ask if we should use it.
                if (this._updateVersion == null || this._updateVersion < args.Version)
                {
                    var allowUpdate = false;
                    this._fgba.SendMessage(_ => allowUpdate = this._bundleUI.OnUpdateAvailable(args.UpdateLocation, args.Title));
                    if (allowUpdate)
                    {
                        args.Result = Result.Ok;
                        // Registers the accepted update's location and size with the engine; no
                        // hash is given.
                        this.Engine.SetUpdate(null, args.UpdateLocation, args.Size, UpdateHashType.None, null);

                        // Remembered so that a lower entry later in the feed is not offered, and
                        // so that OnDetectUpdateComplete can switch to UpdateReplace.
                        this._updateVersion = args.Version;
                    }
                }
            }

            this.CheckCanceled(args);
        }

        /// <summary>
        /// A failed update check only sets the flag read by OnDetectComplete; the detect itself
        /// carries on.
        /// </summary>
        protected override void OnDetectUpdateComplete(DetectUpdateCompleteEventArgs args)
        {
            if (Errors.Failed(args.Status))
            {
                this._updateDetectFailed = true;
            }
            else
            {
                // If the user decided to switch to a new version, switch the bundle action so it appears they are performing
                // the same action but using a different version.
                if (this._updateVersion != null && this._version < this._updateVersion)
                {
                    this._fgba.PlanAction = BundleAction.UpdateReplace;
                }
            }
        }

        /// <summary>
        /// These detect hooks only return Cancel when the shared state is canceled.
        /// </summary>
        protected override void OnDetectCompatiblePackage(DetectCompatiblePackageEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnDetectPriorBundle(DetectPriorBundleEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnDetectPackageBegin(DetectPackageBeginEventArgs args)
        {
            this.CheckCanceled(args);
        }

        /// <summary>
        /// Records every related bundle. For upgrade relations during Install it also settles the
        /// same-version and downgrade cases. For a same-version bundle (operation None) the UI may
        /// pick an action, which is stored for OnPlanRelatedBundle. If the UI answers Unknown, or
        /// the engine reports a downgrade, the UI must approve the downgrade or detect fails with
        /// ErrorProductVersion.
        /// </summary>
        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            var e = Errors.S_OK;

            args.Result = Result.None;

            this._fgba.AddRelatedBundle(args.ProductCode, args.RelationType, args.Version);
            if (RelationType.Upgrade == args.RelationType && BundleAction.Install == this._fgba.PlanAction)
            {
                var sameVersionAction = BundleSameVersionAction.Unknown;
                if (RelatedOperation.None == args.Operation)
                {
                    // No new version specified, ask user if they want to upgrade to same version
                    this._fgba.SendMessage(_ => sameVersionAction = this._bundleUI.OnSameVersionInstalled(args.ProductCode, args.BundleTag, args.PerMachine, args.Version));

                    // The choice is stored only if GetPackage finds an entry for this product
                    // code; OnPlanRelatedBundle later looks the entry up by bundle id.
                    var package = this._fgba.GetPackage(args.ProductCode);

                    if (package != null && BundleSameVersionAction.Unknown != sameVersionAction)
                    {
                        package.SameVersionAction = sameVersionAction;
                    }
                }

                // Example: a same-version bundle for which the UI answered Unknown goes on to the
                // downgrade prompt; one for which the UI picked an action skips it, and so do
                // operations other than None and Downgrade.
                if ((BundleSameVersionAction.Unknown == sameVersionAction && RelatedOperation.None == args.Operation)
                    || RelatedOperation.Downgrade == args.Operation)
                {
                    var allowDowngrade = false;
                    // A newer version of the bundle is already installed, ask the user if they want to downgrade.
                    this._fgba.SendMessage(_ => allowDowngrade = this._bundleUI.OnDowngradeAllowed(args.ProductCode, this._perMachine));

                    // Downgrading is not allowed by default, so only allow
                    // it if the UI approved.
                    if (!allowDowngrade)
                    {
                        e = ErrorProductVersion;
                    }
                }
            }

            this.CheckFailed(e, args);
        }

        /// <summary>
        /// Attaches the related MSI product to the package with this id; an unknown package id is
        /// ignored.
        /// </summary>
        protected override void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs args)
        {
            this._fgba.GetPackage(args.PackageId)?.AddRelatedPackage(new BundleRelatedPackage(
                args.PackageId,
                args.ProductCode,
                args.PerMachine,
                args.Version,
                args.Operation.ToBundleRelatedOperation()));

            this.CheckCanceled(args);
        }

        protected override void OnDetectTargetMsiPackage(DetectTargetMsiPackageEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnDetectMsiFeature(DetectMsiFeatureEventArgs args)
        {
            // Stores the detected state on the matching feature of the package; a missing package
            // or feature is ignored.
            var package = this._fgba.GetPackage(args.PackageId);
            var feature = package?.Features.FirstOrDefault(f => f.Id == args.FeatureId);

            if (feature != null)
            {
                feature.SetFeatureDetectState(args.State.ToBundleFeatureState());
            }

            this.CheckCanceled(args);
        }

        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs args)
        {
            // Records the package's detect status and state; these args carry no result, so there
            // is no cancel check.
            this._fgba.GetPackage(args.PackageId)?.SetPackageDetectState(args.Status, args.State.ToBundlePackageState());
        }

        /// <summary>
        /// If detect failed after the first update check failed, detection runs once more; the
        /// counter is then no longer 1, so there is no second update prompt and no further retry.
        /// Otherwise, on success and with every condition passing, the UI gets the start call for
        /// the plan action.
        /// </summary>
        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            if (Errors.Failed(args.Status) && this._updateDetectFailed && 1 == this._detectUpdateAttempts)
            {
                this.Engine.Detect(this._bundleUI.WindowHandle); // try to detect again without update again.
            }
            else if (!this.CheckFailed(args.Status) && !this.AnyConditionsFailed())
            {
                // Because of short-circuit evaluation, AnyConditionsFailed runs only after a
                // successful detect status. If the UI returns true from its start call, Go is not
                // called here.
                var handled = false;
                var fullUI = this.Command.Display == Display.Full;
                switch (this._fgba.PlanAction)
                {
                    case BundleAction.Help:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartHelp(fullUI));
                        break;
                    case BundleAction.Layout:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartLayout(fullUI));
                        break;
                    case BundleAction.Install:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartInstall(fullUI));
                        break;
                    case BundleAction.Modify:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartModify(fullUI));
                        break;
                    case BundleAction.Repair:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartRepair(fullUI));
                        break;
                    case BundleAction.Uninstall:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartUninstall(fullUI));
                        break;
                    case BundleAction.UpdateReplace:
                        this._fgba.SendMessage(_ => handled = this._bundleUI.OnStartUpdateReplace(fullUI));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("action", this._fgba.PlanAction, @"Unsupported bootstrapper action.");
                }

                // Go runs only if the UI did not handle the start and no cancel or failure is
                // pending.
                if (!handled && !this._fgba.CheckCanceled() && !this._fgba.CheckFailed())
                {
                    this._fgba.Go();
                }
            }
        }
        #endregion
             
        #region Plan
        protected override void OnPlanBegin(PlanBeginEventArgs args)
        {
            this.CheckCanceled(args);
        }

        /// <summary>
        /// Applies the same-version choice stored during detect. Upgrade requests the related
        /// bundle Absent and any other value above Unknown requests None; Unknown leaves the
        /// engine's planned state.
        /// </summary>
        protected override void OnPlanRelatedBundle(PlanRelatedBundleEventArgs args)
        {
            var package = this._fgba.GetPackage(args.BundleId);

            if (package != null && BundleSameVersionAction.Unknown < package.SameVersionAction)
            {
                args.State = package.SameVersionAction == BundleSameVersionAction.Upgrade ? RequestState.Absent : RequestState.None;
            }

            this.CheckCanceled(args);
        }

        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
        {
            // Override the package request state if desired.
            var package = this._fgba.GetPackage(args.PackageId);
            // Only packages whose request state was set explicitly override the state the engine
            // planned.
            if (package != null && package.RequestStateSet)
            {
                args.State = package.RequestState.ToRequestState();
            }

            this.CheckCanceled(args);
        }

        protected override void OnPlanCompatiblePackage(PlanCompatiblePackageEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnPlanTargetMsiPackage(PlanTargetMsiPackageEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnPlanMsiFeature(PlanMsiFeatureEventArgs args)
        {
            // Finds the feature by id within the package; a feature whose request state was not
            // set keeps the engine's choice.
            var package = this._fgba.GetPackage(args.PackageId);
            var feature = package?.Features.FirstOrDefault(f => f.Id == args.FeatureId);

            // Override the feature request state if desired.
            if (feature != null && feature.RequestStateSet)
            {
                args.State = feature.RequestState.ToFeatureState();
            }

            this.CheckCanceled(args);
        }

        /// <summary>
        /// Stores the planned execute and rollback actions only on success; CalculateProgressAction
        /// reads them during apply.
        /// </summary>
        protected override void OnPlanPackageComplete(PlanPackageCompleteEventArgs args)
        {
            if (Errors.Succeeded(args.Status))
            {
                var package = this._fgba.GetPackage(args.PackageId);
                package?.SetExecuteState(args.Execute.ToBundleActionState(), args.Rollback.ToBundleActionState());
            }
        }

        /// <summary>
        /// Updates the taskbar state and, if planning succeeded, shows the progress screen for the
        /// plan action and starts apply. Help, or any other action without a progress screen, sets
        /// ErrorInstallFailure, so apply does not start.
        /// </summary>
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            this.SetTaskbarStatus(args.Status);

            if (!this.CheckFailed(args.Status))
            {
                var e = Errors.S_OK;
                // The progress screen uses any display level above None, while the start screens
                // in detect check for Full.
                var showUI = this.Command.Display > Display.None;
                switch (this._fgba.PlanAction)
                {
                    case BundleAction.Layout:
                        this._fgba.SendMessage(_ => this._bundleUI.OnStartProgressLayout(showUI));
                        break;
                    case BundleAction.Install:
                        this._fgba.SendMessage(_ => this._bundleUI.OnStartProgressInstall(showUI));
                        break;
                    case BundleAction.Modify:
                        this._fgba.SendMessage(_ => this._bundleUI.OnStartProgressModify(showUI));
                        break;
                    case BundleAction.Repair:
                        this._fgba.SendMessage(_ => this._bundleUI.OnStartProgressRepair(showUI));
                        break;
                    case BundleAction.Uninstall:
                        this._fgba.SendMessage(_ => this._bundleUI.OnStartProgressUninstall(showUI));
                        break;
                    case BundleAction.UpdateReplace:
                        this._fgba.SendMessage(_ => this._bundleUI.OnStartProgressUpdateReplace(showUI));
                        break;
                    default:
                        e = ErrorInstallFailure;
                        break;
                }

                if (!this.CheckFailed(e))
                {
                    // The UI window handle is given to the engine as the parent window for apply.
                    this.Engine.Apply(this._bundleUI.WindowHandle);
                }
            }
        }
        #endregion

        #region Apply

        /// <summary>
        /// Resets every progress field so that values from an earlier apply do not carry over;
        /// _applying makes OnSystemShutdown refuse non-critical session ends.
        /// </summary>
        protected override void OnApplyBegin(ApplyBeginEventArgs args)
        {
            this._applying = true;

            this._cacheComplete = false;
            this._executeComplete = false;
            this._overallCachePercentage = 0;
            this._overallExecutePercentage = 0;
            this._overallProgressPercentage = 0;

            this.CheckCanceled(args);
        }

        protected override void OnElevate(ElevateEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnRegisterBegin(RegisterBeginEventArgs args)
        {
            this.CheckCanceled(args);
        }

        #region Cache
        protected override void OnCacheBegin(CacheBeginEventArgs args)
        {
            // Sends overall progress so the UI sees the start of the cache phase.
            this.SendProgressMessage();

            this.CheckCanceled(args);
        }

        protected override void OnCachePackageBegin(CachePackageBeginEventArgs args)
        {
            // Marks the package as acquiring and reports 0% for it before the overall progress.
            var package = _fgba.GetPackage(args.PackageId);
            if (package != null)
            {
                package.SetApplyPhase(BundleApplyPhase.Acquire);
                this.SendPackageProgressMessage(package, 0);
            }

            this.SendProgressMessage();
            this.CheckCanceled(args);
        }

        protected override void OnCacheAcquireBegin(CacheAcquireBeginEventArgs args)
        {
            // Records the cache operation so that CalculateProgressAction can choose the progress
            // action for this package or container.
            var package = this._fgba.GetPackage(args.PackageOrContainerId);

            package?.SetApplyPhase(BundleApplyPhase.Acquire, args.Operation.ToBundleCacheOperation());

            this.CheckCanceled(args);
        }

        protected override void OnCacheAcquireProgress(CacheAcquireProgressEventArgs args)
        {
            // Relays the engine's cache percentage for the package; cacheComplete defaults to
            // false, so 100 is shown as 99.
            this.SendPackageProgressMessage(args.PackageOrContainerId, args.OverallPercentage);

            // We ignore errors and always have the engine continue (the extra log
            // noise isn't worth reporting since Setup will likely fail and report
            // the fatal error).
            if (Display.Embedded == this.Command.Display)
            {
                args.Result = (Result)this.Engine.SendEmbeddedProgress(this._overallProgressPercentage, this._overallProgressPercentage);
            }

            // With result-bearing args, CheckStatus forces Error after any earlier failure,
            // records an engine Error as a failure, and turns cancel either way between the result
            // and the shared state.
            this.CheckStatus(args);
        }

        protected override void OnCacheAcquireComplete(CacheAcquireCompleteEventArgs args)
        {
            this.CheckStatus(args);
        }

        protected override void OnCacheVerifyBegin(CacheVerifyBeginEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnCacheVerifyComplete(CacheVerifyCompleteEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnCachePackageComplete(CachePackageCompleteEventArgs args)
        {
            // Forces the package's cache progress to 100, marked complete. The taskbar is updated
            // unless the engine is about to retry the package.
            var package = this._fgba.GetPackage(args.PackageId);
            this.SendPackageProgressMessage(package, 100, true);

            if (args.Result != Result.Retry)
            {
                this.SetTaskbarStatus(args.Status);
            }

            this.CheckStatus(args);
        }

        protected override void OnCacheComplete(CacheCompleteEventArgs args)
        {
            // Setting both the flag and 100% lets SendProgressMessage show the cache at 100
            // instead of 99.
            this._cacheComplete = true;
            this._overallCachePercentage = 100;
            this.SendProgressMessage();

            this.CheckStatus(args);
        }
        #endregion

        #region Execute

        protected override void OnExecuteBegin(ExecuteBeginEventArgs args)
        {
            // Resets execute progress at the start of the execute phase.
            this._executeComplete = false;
            this._overallExecutePercentage = 0;
            this.SendProgressMessage();

            this.CheckStatus(args);
        }

        protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
        {
            // ShouldExecute false means the engine is running this package as rollback.
            // RollingBack drives the taskbar Error state, and the phase selects the rollback
            // action in CalculateProgressAction.
            this._fgba.RollingBack = !args.ShouldExecute;

            var package = this._fgba.GetPackage(args.PackageId);
            package?.SetApplyPhase(args.ShouldExecute ? BundleApplyPhase.Execute : BundleApplyPhase.Rollback);

            // Cache progress is reported complete here, with execute progress starting at 0.
            this.SendPackageProgressMessage(package, 100, true);

            this.CheckStatus(args);
        }

        protected override void OnExecutePatchTarget(ExecutePatchTargetEventArgs args)
        {
            this.CheckStatus(args);
        }

        /// <summary>
        /// Chooses the response to an engine error. Embedded mode forwards the error to the parent
        /// engine. Otherwise the UI may answer; if it returns null in full display, authentication
        /// errors get TryAgain and all others show a message box whose button result is returned.
        /// With no UI answer and a display other than Full, the engine's suggested result stands.
        /// </summary>
        protected override void OnError(ErrorEventArgs args)
        {
            var result = args.Result;

            if (Display.Embedded == this.Command.Display)
            {
                result = (Result)this.Engine.SendEmbeddedError(args.ErrorCode, args.ErrorMessage, args.UIHint);
            }
            else
            {
                var r = this._bundleUI.OnError(args.ErrorType.ToBundleErrorType(), args.PackageId, args.ErrorCode, args.ErrorMessage, args.UIHint, args.Result.ToBundleResult());

                if (r.HasValue)
                {
                    result = r.Value.ToResult();
                }
                else if (Display.Full == this.Command.Display)
                {
                    if (ErrorType.HttpServerAuthentication == args.ErrorType || ErrorType.HttpProxyAuthentication == args.ErrorType)
                    {
                        result = Result.TryAgain;
                    }
                    else
                    {
                        // A message is shown as given only when it is non-empty and the error is a
                        // Windows Installer error; every other case shows the system text for the
                        // error code.
                        var message = args.ErrorMessage ?? string.Empty;
                        if (string.IsNullOrEmpty(message) || ErrorType.WindowsInstaller != args.ErrorType)
                        {
                            message = new Win32Exception(args.ErrorCode).Message;
                        }

                        result = (Result)this._fgba.DisplayMessageBox(message, null, args.UIHint);
                    }
                }
            }

            args.Result = result;
        }

        protected override void OnProgress(ProgressEventArgs args)
        {
            // The taskbar stays at most 99 here because complete is false.
            this.SetTaskbarProgress(args.OverallPercentage);

            // SendProgressMessage shows an overall 100 as 99 until _executeComplete is set, which
            // only OnApplyComplete does.
            this._overallProgressPercentage = args.OverallPercentage;
            this.SendProgressMessage();

            // We ignore errors and always have the engine continue (the extra log
            // noise isn't worth reporting since Setup will likely fail and report
            // the fatal error).
            if (Display.Embedded == this.Command.Display)
            {
                args.Result = (Result)this.Engine.SendEmbeddedProgress(this._overallProgressPercentage, this._overallProgressPercentage);
            }

            this.CheckStatus(args);
        }

        protected override void OnExecuteProgress(ExecuteProgressEventArgs args)
        {
            // Reports the package's cache as complete and passes on the engine's execute
            // percentage; 100 is shown as 99 until OnExecutePackageComplete.
            this.SendPackageProgressMessage(args.PackageId, 100, true, args.OverallPercentage);

            // We ignore errors and always have the engine continue (the extra log
            // noise isn't worth reporting since Setup will likely fail and report
            // the fatal error).
            if (Display.Embedded == this.Command.Display)
            {
                args.Result = (Result)this.Engine.SendEmbeddedProgress(this._overallProgressPercentage, this._overallProgressPercentage);
            }

            this.CheckStatus(args);
        }

        /// <summary>
        /// Embedded mode forwards only errors and warnings to the parent, using the message type as
        /// the code; other MSI messages keep their result. Otherwise the UI may answer; with no
        /// answer in full display, errors and warnings show a message box.
        /// </summary>
        protected override void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args)
        {
            if (Display.Embedded == this.Command.Display)
            {
                if (InstallMessage.Error == args.MessageType || InstallMessage.Warning == args.MessageType)
                {
                    args.Result = (Result)this.Engine.SendEmbeddedError(unchecked((int)args.MessageType), args.Message, args.DisplayParameters);
                }
            }
            else
            {
                var package = this._fgba.GetPackage(args.PackageId);
                var showUI = Display.Full == this.Command.Display;
                BundleResult? result = null;

                // The package lookup may return null and is passed to the UI as it is; the data is
                // copied to an array, or passed as null when absent.
                this._fgba.SendMessage(_ => result = this._bundleUI.OnMsiMessage(package, args.MessageType.ToBundleInstallMessage(), args.Message, args.DisplayParameters, args.Data?.ToArray(), showUI));

                if (result.HasValue)
                {
                    args.Result = result.Value.ToResult();
                }
                else if (showUI)
                {
                    if (InstallMessage.Error == args.MessageType || InstallMessage.Warning == args.MessageType)
                    {
                        args.Result = (Result)this._fgba.DisplayMessageBox(args.Message, null, args.DisplayParameters);
                    }
                }
            }

            this.CheckCanceled(args);
        }

        protected override void OnExecuteFilesInUse(ExecuteFilesInUseEventArgs args)
        {
            this.CheckCanceled(args);
        }

        protected override void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args)
        {
            // On success the package is forced to full progress in both phases; the completion
            // message below is sent for failures too.
            var package = this._fgba.GetPackage(args.PackageId);

            if (Errors.Succeeded(args.Status))
            {
                // If a success status was returned, ensure the package gets to the final possible progress for this phase in case
                // the numbers from the engine don't exactly line up.
                this.SendPackageProgressMessage(package, 100, true, 100, true);
            }

            // Carries the engine status so the UI can tell success from failure for this package.
            this.SendPackageCompleteMessage(package, args.Status);
            this.CheckCanceled(args);

            // A retry leaves the taskbar alone, since the engine runs the package again.
            if (args.Result != Result.Retry)
            {
                this.SetTaskbarStatus(args.Status);
            }
        }

        /// <summary>
        /// Finishes apply and forces every progress value to 100 with its completion flag, so
        /// nothing stays at 99. A user-exit status then shows the cancel screen. Any other status
        /// that passes CheckFailed shows the success screen, unless the UI takes over a restart the
        /// engine has already started.
        /// </summary>
        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            this.SetTaskbarStatus(args.Status);
            // A restart counts as required only if the engine needs one and the command's restart
            // setting is above Never. Example: the engine reports RestartRequired while the
            // setting is Never, so RestartRequired is false, _restartResult becomes None and Quit
            // returns no reboot code.
            this._fgba.RestartRequired = args.Restart != ApplyRestart.None && this.Command.Restart > Restart.Never;
            this._fgba.AllowRestart = this._fgba.RestartRequired;

            this._restartResult = this._fgba.RestartRequired ? args.Restart : ApplyRestart.None;

            // Passing complete as true is what lets the taskbar reach 100.
            this.SetTaskbarProgress(100, true);

            var showUI = this.Command.Display > Display.None;

            this._cacheComplete = true;
            this._executeComplete = true;
            this._overallCachePercentage = 100;
            this._overallExecutePercentage = 100;
            this._overallProgressPercentage = 100;
            this.SendProgressMessage();

            if (showUI)
            {
                // With UI shown, waits 250 ms after the final progress message before making the
                // completion calls.
                Thread.Sleep(250);
            }

            // Cleared before the completion calls, so from here on a session end is no longer
            // refused.
            this._applying = false;

            var fullUI = this.Command.Display == Display.Full;

            if (args.Status == Errors.ERROR_INSTALL_USEREXIT || args.Status == HResultInstallUserExit)
            {
                this._fgba.PostMessage(_ => this._bundleUI.OnCompleteCancel(this._fgba.RestartRequired, fullUI));
            }
            else if (!this.CheckFailed(args.Status, args))
            {
                // OnForceReboot is asked only when the engine has already started a restart; if it
                // returns true, the success screen is not posted.
                var handledForceRestart = false;
                if (ApplyRestart.RestartInitiated == this._restartResult)
                {
                    this._fgba.SendMessage(_ => handledForceRestart = this._bundleUI.OnForceReboot(args.Status, fullUI));
                }

                if (!handledForceRestart)
                {
                    this._fgba.PostMessage(_ => this._bundleUI.OnCompleteSuccess(this._fgba.RestartRequired, fullUI));
                }
            }
        }       
        #endregion

        #endregion


        /// <summary>
        /// Finds a source for a missing payload. The UI goes first: a new download source wins over
        /// a new local path, and a UI answer with neither is an error. Without a UI answer, an
        /// existing download source leads to a download; in full display the user picks a file to
        /// retry with, or the result is Cancel; otherwise the result is Error.
        /// </summary>
        protected override void OnResolveSource(ResolveSourceEventArgs args)
        {
            var resolvedSource = new BundleResolveSourceLocation();

            if (this._bundleUI.OnResolveSource(args.PackageOrContainerId, args.PayloadId, args.LocalSource, args.DownloadSource, resolvedSource))
            {
                if (!string.IsNullOrEmpty(resolvedSource.NewDownloadSource))
                {
                    // Proxy credentials from the UI are passed along with the new download source.
                    this.Engine.SetDownloadSource(args.PackageOrContainerId, args.PayloadId, resolvedSource.NewDownloadSource, resolvedSource.ProxyUserName, resolvedSource.ProxyUserPassword);
                    args.Result = Result.Download;
                }
                else if (!string.IsNullOrEmpty(resolvedSource.NewLocalSource))
                {
                    this.Engine.SetLocalSource(args.PackageOrContainerId, args.PayloadId, resolvedSource.NewLocalSource);
                    // Retry makes the engine try the payload again from the new local path.
                    args.Result = Result.Retry;
                }
                else
                {
                    args.Result = Result.Error;
                }
            }
            else if (!string.IsNullOrEmpty(args.DownloadSource))
            {
                args.Result = Result.Download;
            }
            else if (this.Command.Display == Display.Full)
            {
                string sourcePath;
                if (DialogResult.OK == this._fgba.DisplayOpenFileDialog(args.LocalSource, "All Files|*.*", out sourcePath))
                {
                    this.Engine.SetLocalSource(args.PackageOrContainerId, args.PayloadId, sourcePath);
                    args.Result = Result.Retry;
                }
                else
                {
                    args.Result = Result.Cancel;
                }
            }
            else
            {
                args.Result = Result.Error;
            }

            this.CheckCanceled(args);
        }

        protected override void OnLaunchApprovedExeBegin(LaunchApprovedExeBeginArgs args)
        {
            this.CheckCanceled(args);
        }

        #endregion

        #region Application and State Mangement

        private void Initialize()
        {
            // Must run before anything reads _fgba, _conditions or _version; it builds the shared
            // application object from the command, the engine and the parsed packages.
            var app = BundleApplicationData.Parse();

            this._fgba = new BundleApplication(this.Command, this.Engine, app.Document, app.LogVariable, app.Packages);

            this._perMachine = app.PerMachine;
            this._conditions = app.Conditions;

            this._version = this._fgba.GetVersionVariable("WixBundleVersion");
        }

        /// <summary>
        /// Turns the final state into the engine exit code. A started or pending restart overrides
        /// any code, and a success code becomes user-exit if the run was canceled. Example:
        /// ERROR_SUCCESS with _restartResult RestartRequired quits with
        /// ERROR_SUCCESS_REBOOT_REQUIRED; ERROR_SUCCESS after a cancel quits with
        /// ERROR_INSTALL_USEREXIT.
        /// </summary>
        private void Quit(int exitCode)
        {
            var e = exitCode;
            if (ApplyRestart.RestartInitiated == this._restartResult)
            {
                e = Errors.ERROR_SUCCESS_REBOOT_INITIATED;
            }
            else if (ApplyRestart.RestartRequired == this._restartResult)
            {
                e = Errors.ERROR_SUCCESS_REBOOT_REQUIRED;
            }
            else if (Errors.ERROR_SUCCESS == e && this._fgba.CheckCanceled())
            {
                e = Errors.ERROR_INSTALL_USEREXIT;
            }

            this.Engine.Quit(e);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Forces Cancel when the shared cancel state is set, and returns true whenever the result
        /// is Cancel, including a Cancel that was already in the args.
        /// </summary>
        private bool CheckCanceled(ResultEventArgs args)
        {
            if (_fgba.CheckCanceled())
            {
                args.Result = Result.Cancel;
            }

            return Result.Cancel == args.Result;
        }

        private bool CheckFailed(int errorCode)
        {
            // Returns what _fgba reports for the code and leaves every result untouched.
            return _fgba.CheckFailed(errorCode);
        }

        /// <summary>
        /// A failure sets Error and returns true; otherwise this falls back to the cancel check, so
        /// callers get true on either a failure or a cancel.
        /// </summary>
        private bool CheckFailed(int errorCode, ResultEventArgs args)
        {
            if (_fgba.CheckFailed(errorCode))
            {
                args.Result = Result.Error;
                return true;
            }

            return this.CheckCanceled(args);
        }

        ///<summary>
        /// Uses the current progress status to help make a decision on the result to return to the back-end.
        ///</summary>
        ///<remarks>
        /// Note that successful and cancel status codes are *not* checked in this method because they are
        /// handled in the OnApplyComplete event to take into account the self-elevation scenario (which
        /// finishes with a success code when the actual result is to wait for the elevated process to finish).
        ///</remarks>
        private void CheckStatus(ResultEventArgs args)
        {
            // If the user requested stopping or we've already failed then override the result returned
            // so we look like we are cancelling and stop the BA.
            if (this._fgba.CheckFailed())
            {
                // Any earlier failure forces Error on every later callback that reaches here.
                args.Result = Result.Error;
            }
            else if (Result.Error == args.Result)
            {
                // An Error result from the engine is recorded as ErrorInstallFailure in the shared
                // state, and the result stays Error.
                this.CheckFailed(ErrorInstallFailure);
            }
            else if (this._fgba.CheckCanceled())
            {
                args.Result = Result.Cancel;
            }
            else if (Result.Cancel == args.Result)
            {
                // A Cancel result from the engine is copied into the shared cancel state, so later
                // callbacks cancel too.
                this._fgba.Cancel();
            }
        }

        /// <summary>
        /// Uses the current progress status to help make a decision on the result to return to the back-end.
        /// </summary>
        /// <remarks>
        /// Note that this event can have successful or cancel status codes; it is not an error to check.
        /// </remarks>
        private void CheckStatus(ResultStatusEventArgs args)
        {
            // The engine status decides failure here; unlike the ResultEventArgs overload, a
            // Cancel result from the engine is not copied into the shared state.
            if (this._fgba.CheckFailed(args.Status))
            {
                args.Result = Result.Error;
            }
            else if (this._fgba.CheckCanceled())
            {
                args.Result = Result.Cancel;
            }
        }       

        /// <summary>
        /// Uses the status only to determine what to do.
        /// </summary>
        /// <remarks>
        /// This is used when there is no ResultEventArgs (like after the execute is complete).
        /// Note that this event can have successful or cancel status codes; it is not an error to check.
        /// </remarks>
        private void CheckStatus(StatusEventArgs args)
        {
            // The return value is ignored; the call only records a failing status.
            this._fgba.CheckFailed(args.Status);
        }

        /// <summary>
        /// Inspects all configured conditions; gives UI a chance to display the failure message in its own UI.
        /// </summary>
        private bool AnyConditionsFailed()
        {
            // Stops at the first condition whose failure is not handled. The raw message is logged
            // and the formatted one is shown. In full display, if OnConditionFailure returns true,
            // the loop moves on to the next condition. Otherwise the run is marked failed, a
            // message box appears in full display, the UI is stopped and true is returned. An
            // exception during evaluation also fails the run and returns true.
            var result = false;
            foreach (var condition in this._conditions)
            {
                try
                {
                    if (!this.Engine.EvaluateCondition(condition.Condition))
                    {
                        var formattedMessage = this.Engine.FormatString(condition.Message);
                        this._fgba.LogError(ErrorInstallFailure, condition.Message);

                        if (Display.Full != this.Command.Display || !this._bundleUI.OnConditionFailure(condition, formattedMessage))
                        {
                            this._fgba.TrySetFailure(ErrorInstallFailure);
                            result = true;

                            if (Display.Full == this.Command.Display)
                            {
                                this._fgba.DisplayMessageBox(formattedMessage, null, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                            this._bundleUI.Stop();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._fgba.FailOnException(ex);
                    result = true;
                    break;
                }
            }

            return result;
        }

        private void SendProgressMessage()
        {
            // Builds overall progress from the shared fields and shows each 100 as 99 until its
            // phase is marked complete. Overall uses _executeComplete. Example: after
            // OnCacheComplete the cache shows 100, while an overall 100 from OnProgress still
            // shows 99 until OnApplyComplete.
            var progress = new BundleOverallProgress()
            {
                CachePercentage = (this._overallCachePercentage == 100) && !this._cacheComplete ? 99 : this._overallCachePercentage,
                ExecutePercentage = (this._overallExecutePercentage == 100) && !this._executeComplete ? 99 : this._overallExecutePercentage,
                OverallPercentage = (this._overallProgressPercentage == 100) && !this._executeComplete ? 99 : this._overallProgressPercentage,
                RestartRequired = this._fgba.RestartRequired,
                ShowUI = this.Command.Display > Display.None
            };

            this._fgba.SendMessage(_ => this._bundleUI.OnProgress(progress));
        }

        private void SendPackageProgressMessage(string packageId, int cachePercentage, bool cacheComplete = false, int executePercentage = 0, bool executeComplete = false)
        {
            // Unknown package ids send no message.
            var package = _fgba.GetPackage(packageId);

            if (package != null)
            {
                SendPackageProgressMessage(package, cachePercentage, cacheComplete, executePercentage, executeComplete);
            }
        }

        /// <summary>
        /// Overall package progress weights execute twice as much as cache. Example: cache 100
        /// complete with execute 40 gives (100 + 80) / 3 = 60. Execute 100 not yet complete is
        /// first capped to 99, giving (100 + 198) / 3 = 99 in integer division.
        /// </summary>
        private void SendPackageProgressMessage(BundlePackage package, int cachePercentage, bool cacheComplete = false, int executePercentage = 0, bool executeComplete = false)
        {
            // Don't allow cache percentage to appear complete until the cache has actually completed.
            cachePercentage = 100 == cachePercentage && !cacheComplete ? 99 : cachePercentage;
            // Don't allow execute percentage to appear complete until the execute has actually completed.
            executePercentage = 100 == executePercentage && !executeComplete ? 99 : executePercentage;

            var progress = new BundlePackageProgress()
            {
                Package = package,
                Phase = package.ApplyPhase,
                CachePercentage = cachePercentage,
                ExecutePercentage = executePercentage,
                OverallPercentage = (100 == executePercentage && !executeComplete) ? 99 : (cachePercentage + executePercentage * 2) / 3, // for packages, combine cache and execute to get the overall percentage
                RestartRequired = this._fgba.RestartRequired,
                ShowUI = this.Command.Display > Display.None,
                Action = CalculateProgressAction(package)
            };

            this._fgba.SendMessage(_ => this._bundleUI.OnPackageProgress(progress));
        }

        private void SendPackageCompleteMessage(BundlePackage package, int errorCode)
        {
            BundleProgressAction action = CalculateProgressAction(package);
            this._fgba.SendMessage(_ => this._bundleUI.OnPackageComplete(package, action, errorCode));
        }        

        /// <summary>
        /// Shows 100 as 99 unless complete is true, which only OnApplyComplete passes.
        /// </summary>
        private void SetTaskbarProgress(int percentage, bool complete = false)
        {
            // Don't allow taskbar percentage to appear complete until the overall installation has actually completed.
            TaskbarProgress.SetProgress(this._bundleUI.WindowHandle, 100 == percentage && !complete ? 99 : percentage, 100);
        }

        /// <summary>
        /// Error wins over Paused: rollback, an earlier failure or a failing status shows Error, a
        /// cancel with no failure shows Paused, and anything else shows Normal.
        /// </summary>
        private void SetTaskbarStatus(int statusCode)
        {
            // Show that the installation is rolling back, paused, or failed.
            TaskbarProgressState state = TaskbarProgressState.Normal;
            if (this._fgba.RollingBack || this._fgba.CheckFailed() || Errors.Failed(statusCode))
            {
                state = TaskbarProgressState.Error;
            }
            else if (this._fgba.CheckCanceled())
            {
                state = TaskbarProgressState.Paused;
            }

            TaskbarProgress.SetState(this._bundleUI.WindowHandle, state);
        }

        /// <summary>
        /// Maps the package's current phase to a progress action. During acquire the cache
        /// operation decides, and during execute or rollback the planned action for that direction
        /// decides. An acquire with any other cache operation, or a package with no phase yet,
        /// gives Unknown.
        /// </summary>
        private static BundleProgressAction CalculateProgressAction(BundlePackage package)
        {
            switch (package.ApplyPhase)
            {
                case BundleApplyPhase.Acquire:
                    switch (package.CacheOperation)
                    {
                        case BundleCacheOperation.Copy:
                            return BundleProgressAction.FirstCacheAction;
                        case BundleCacheOperation.Download:
                            return BundleProgressAction.CacheDownload;
                        case BundleCacheOperation.Extract:
                            return BundleProgressAction.LastCacheAction;
                    }
                    break;
                case BundleApplyPhase.Execute:
                    return package.ExecuteAction.ToBootstrapperPackageAction();
                case BundleApplyPhase.Rollback:
                    return package.RollbackAction.ToBootstrapperPackageAction();
            }

            return BundleProgressAction.Unknown; // if we didn't compute a progress action yet, return Unknown.
        }

        #endregion
    }
}
