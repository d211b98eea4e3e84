/*
 * Acts as the installer's UI object. The framework's factory creates it; it then runs a WPF
 * dispatcher and main window on the thread that calls Run, and turns the engine's lifecycle
 * callbacks into .NET events for the current wizard view model. Which wizard is shown depends on
 * the action the engine initializes: install, a maintenance action, or a failure page when a
 * failure completes before any wizard exists. Without the full UI, no wizard is shown and the
 * completion callbacks shut the dispatcher down. InitializeSynchronizationContext must run before
 * InvokeOnUI or Stop, since both use the dispatcher it stores.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using EvneVex.BundleApplicationFramework;
using VelroLor.Sequences;
using VelroLor.ViewModels;

namespace VelroLor
{
    /// <summary>
    /// The installer's UI, loaded by the bundle application framework: runs the main window on
    /// the framework's UI thread and passes the engine's callbacks to the wizard as events.
    /// </summary>
    public class BundleApplication : BundleUIBase, IBundleUIEvents
    {
        private Dispatcher _dispatcher;
        private BundleUIWizardViewModel _wizard;
        private InstallSequence _installSequence;
        private BundlePackage _currentPackage;

        public BundleApplication(IBundleApplication engine)
        {
            Engine = engine;
            // The static Current is set to the newest instance; constructing a second one replaces
            // it.
            Current = this;
        }

        public static BundleApplication Current { get; private set; }

        public IBundleApplication Engine { get; }

        public Window Window { get; private set; }

        public Version BundleVersion => Engine.GetVersionVariable("WixBundleVersion");

        public event EventHandler InstallStarted;
        public event EventHandler MaintenanceStarted;
        public event EventHandler RepairStarted;
        public event EventHandler UninstallStarted;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<PackageBeginEventArgs> PackageBegin;
        public event EventHandler<CompleteEventArgs> Canceled;
        public event EventHandler<FailureCompleteEventArgs> Failed;
        public event EventHandler<CompleteEventArgs> Succeeded;

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public void InvokeOnUI(Action action) => _dispatcher.Invoke(action);

        /// <summary>
        /// Logs the error and records it as the bundle's failure.
        /// </summary>
        public void SetError(int errorCode, string format, params string[] args)
        {
            Engine.LogError(errorCode, format, args);
            Engine.Error(errorCode);
        }

        public override SynchronizationContext InitializeSynchronizationContext()
        {
            // Captures the calling thread's dispatcher, which InvokeOnUI and Stop later use, and
            // installs it as that thread's synchronization context.
            _dispatcher = Dispatcher.CurrentDispatcher;
            var context = new DispatcherSynchronizationContext(_dispatcher);
            SynchronizationContext.SetSynchronizationContext(context);
            return context;
        }

        public override void Run()
        {
            Window = new MainWindow();
            // Closing the window shuts down the dispatcher loop, which ends Run.
            Window.Closed += (s, e) => Stop();
            // EnsureHandle creates the native handle without showing the window, so WindowHandle
            // is set before UIReady; the window is shown later only by ShowWizard.
            WindowHandle = new WindowInteropHelper(Window).EnsureHandle();

            Engine.UIReady();
            // Blocks in the dispatcher message loop until Stop or the window's Closed handler
            // shuts it down.
            Dispatcher.Run();
        }

        public override void Stop() => _dispatcher.InvokeShutdown();

        public override void OnInitializeInstall(bool fullUI)
        {
            // The install sequence is created even without the full UI, because OnStartInstall
            // validates it in that case.
            _installSequence = new InstallSequence();
            if (fullUI)
            {
                ShowWizard(new InstallWizardViewModel(this, _installSequence));
            }
        }

        public override void OnInitializeModify(bool fullUI) => ShowMaintenanceWizard(fullUI);

        public override void OnInitializeRepair(bool fullUI) => ShowMaintenanceWizard(fullUI);

        public override void OnInitializeUninstall(bool fullUI) => ShowMaintenanceWizard(fullUI);

        /// <summary>
        /// With the full UI the user starts the install from the wizard; otherwise the settings
        /// are checked and applied here and the framework goes on.
        /// </summary>
        public override bool OnStartInstall(bool fullUI)
        {
            if (!fullUI)
            {
                _installSequence.ValidateSequence();
            }
            return fullUI;
        }

        /// <summary>
        /// The user picks repair or uninstall on the maintenance page.
        /// </summary>
        public override bool OnStartModify(bool fullUI) => fullUI;

        public override void OnStartProgressInstall(bool showUI) => InstallStarted?.Invoke(this, EventArgs.Empty);

        public override void OnStartProgressModify(bool showUI) => MaintenanceStarted?.Invoke(this, EventArgs.Empty);

        public override void OnStartProgressRepair(bool showUI) => RepairStarted?.Invoke(this, EventArgs.Empty);

        public override void OnStartProgressUninstall(bool showUI) => UninstallStarted?.Invoke(this, EventArgs.Empty);

        public override void OnProgress(BundleOverallProgress progress) =>
            Progress?.Invoke(this, new ProgressEventArgs(progress.CachePercentage, progress.ExecutePercentage, progress.OverallPercentage));

        public override void OnPackageProgress(BundlePackageProgress packageProgress)
        {
            // PackageBegin fires only when the package changes; repeated progress for the same
            // package, or progress with no package, raises nothing.
            if (packageProgress.Package != null && packageProgress.Package != _currentPackage)
            {
                _currentPackage = packageProgress.Package;
                PackageBegin?.Invoke(this, new PackageBeginEventArgs(_currentPackage.Id, _currentPackage.DisplayName));
            }
        }

        public override void OnCompleteCancel(bool restartRequired, bool fullUI)
        {
            // With no wizard shown, or without the full UI, the UI shuts down instead of raising
            // Canceled.
            if (!fullUI || _wizard == null)
            {
                Stop();
                return;
            }
            Canceled?.Invoke(this, new CompleteEventArgs(restartRequired));
        }

        public override void OnCompleteFailure(bool restartRequired, int errorCode, bool fullUI)
        {
            if (!fullUI)
            {
                Stop();
                return;
            }

            var args = new FailureCompleteEventArgs(restartRequired, errorCode);
            // A failure that completes before any wizard exists gets its own failure wizard;
            // otherwise the existing wizard receives the Failed event.
            if (_wizard == null)
            {
                ShowWizard(new FailureWizardViewModel(this, args));
            }
            else
            {
                Failed?.Invoke(this, args);
            }
        }

        public override void OnCompleteSuccess(bool restartRequired, bool fullUI)
        {
            if (!fullUI || _wizard == null)
            {
                Stop();
                return;
            }
            Succeeded?.Invoke(this, new CompleteEventArgs(restartRequired));
        }

        private void ShowMaintenanceWizard(bool fullUI)
        {
            if (fullUI)
            {
                ShowWizard(new MaintenanceWizardViewModel(this, new MaintenanceSequence()));
            }
        }

        /// <summary>
        /// Marshals to the UI thread and blocks until the wizard is bound and the window is shown;
        /// _wizard is set there, so the completion callbacks see it only after this returns.
        /// </summary>
        private void ShowWizard(BundleUIWizardViewModel wizard) => InvokeOnUI(() =>
        {
            _wizard = wizard;
            Window.DataContext = wizard;
            Window.Show();
        });
    }

    /// <summary>
    /// Found by the framework's BundleUILoader in BundleUI.dll.
    /// </summary>
    public class BundleUIFactory : IBundleUIFactory
    {
        /// <summary>
        /// Each call creates a new application and so replaces BundleApplication.Current.
        /// </summary>
        public IBundleUI CreateBundleUI(IBundleApplication bundleApplication) => new BundleApplication(bundleApplication);
    }
}
