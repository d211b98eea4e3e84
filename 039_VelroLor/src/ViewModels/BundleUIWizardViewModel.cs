/*
 * Shared wizard logic that turns engine events into pages. The constructor subscribes to the
 * start, progress and completion events. A start event records the action type and appends a
 * progress page; progress and package events update that page; success, cancel or failure appends
 * a result page built with the recorded action type. Each switch first disables all existing
 * pages, so pages pile up in Pages and only the newest is active. Every handler does its work
 * through InvokeOnUI.
 */
using System;
using System.Windows.Interop;
using EvneVex.UI;
using EvneVex.UI.WizardFramework.ViewModels;

namespace VelroLor.ViewModels
{
    public abstract class BundleUIWizardViewModel : WizardViewModel
    {
        public const string RestartLaterButtonText = "RESTART LATER";
        public const string RestartNowButtonText = "RESTART NOW";
        public const string CloseButtonText = "CLOSE";

        protected BundleUIWizardViewModel(IBundleUIEvents bundleUIEvents)
        {
            bundleUIEvents.InstallStarted += (s, e) => OnActionStarted(InstallActionType.Install);
            // Maintenance is recorded as Install, so the result pages use install wording for it.
            bundleUIEvents.MaintenanceStarted += (s, e) => OnActionStarted(InstallActionType.Install);
            bundleUIEvents.RepairStarted += (s, e) => OnActionStarted(InstallActionType.Repair);
            bundleUIEvents.UninstallStarted += (s, e) => OnActionStarted(InstallActionType.Uninstall);
            bundleUIEvents.Progress += OnProgress;
            bundleUIEvents.PackageBegin += OnPackageBegin;
            bundleUIEvents.Succeeded += OnSucceeded;
            bundleUIEvents.Canceled += OnCanceled;
            bundleUIEvents.Failed += OnFailed;
        }

        public override string DefaultCancelButtonText => Resources.Localisation.Wizard_CancelButtonText;

        public override string DefaultNextButtonText => Resources.Localisation.Wizard_NextButtonText;

        public override string DefaultPreviousButtonText => Resources.Localisation.Wizard_BackButtonText;

        /// <summary>
        /// Assigned only when an action starts; progress and package updates assume a start event
        /// came first.
        /// </summary>
        private ProgressPageViewModel ProgressPage { get; set; }

        /// <summary>
        /// Remembered from the start event so the result pages can choose install, repair or
        /// uninstall wording.
        /// </summary>
        private InstallActionType ActionType { get; set; }

        protected override bool IsNextButtonEnabled => true;

        protected override bool IsFinishButtonEnabled => true;

        internal IntPtr GetParentWindowHandle()
        {
            IntPtr handle = default;

            // The handle is assigned inside the InvokeOnUI callback and returned afterwards, so
            // the caller gets whatever that callback stored, or IntPtr.Zero if it stored nothing.
            BundleApplication.Current.InvokeOnUI(
                () => handle = new WindowInteropHelper(GetParentWindow())?.Handle ?? IntPtr.Zero);

            return handle;
        }

        internal MainWindow GetParentWindow()
        {
            MainWindow window = null;

            BundleApplication.Current.InvokeOnUI(() => window = (MainWindow) BundleApplication.Current.Window);

            return window;
        }

        private void DisableAllPages()
        {
            foreach (IWizardPageViewModel page in Pages)
            {
                page.Disabled = true;
            }
        }

        private void OnActionStarted(InstallActionType actionType) => BundleApplication.Current.InvokeOnUI(() =>
        {
            ActionType = actionType;
            // Disabling the earlier pages before adding the progress page leaves only the new page
            // enabled.
            DisableAllPages();

            ProgressPage = new ProgressPageViewModel(this, actionType);
            Pages.Add(ProgressPage);
            ActivePage = ProgressPage;
        });

        private void OnProgress(object sender, ProgressEventArgs e) => BundleApplication.Current.InvokeOnUI(
            () => ProgressPage.OverallProgress = e.OverallProgress);

        private void OnPackageBegin(object sender, PackageBeginEventArgs e) => BundleApplication.Current.InvokeOnUI(
            () => ProgressPage.ProgressText = e.DisplayName ?? e.PackageId);

        private void OnSucceeded(object sender, CompleteEventArgs e) => BundleApplication.Current.InvokeOnUI(() =>
        {
            DisableAllPages();

            var successPage = new SuccessPageViewModel(this, e, ActionType);
            Pages.Add(successPage);
            ActivePage = successPage;
        });

        private void OnFailed(object sender, FailureCompleteEventArgs e) => BundleApplication.Current.InvokeOnUI(() =>
        {
            DisableAllPages();

            var failurePage = new FailurePageViewModel(this, e, ActionType);
            Pages.Add(failurePage);
            ActivePage = failurePage;
        });

        private void OnCanceled(object sender, CompleteEventArgs e) => BundleApplication.Current.InvokeOnUI(() =>
        {
            DisableAllPages();

            var cancelPage = new CancelPageViewModel(this, e, ActionType);
            Pages.Add(cancelPage);
            ActivePage = cancelPage;
        });
    }
}
