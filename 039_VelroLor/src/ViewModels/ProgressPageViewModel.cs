/*
 * Drives the wizard's progress page. It sets a title from the action type and exposes overall
 * progress and text for binding. Once the view loads, it rotates a promotional panel (icon,
 * header, image and link) every 20 seconds. Clicking the image or requesting navigation from the
 * view opens the link of the panel shown at that moment. Only Cancel is visible, and cancelling
 * goes through PromptCancel. Rotation state is a tick counter plus the active tuple, while the
 * panel list is static and shared by every instance.
 */
using EvneVex.UI;
using EvneVex.UI.Behaviors;
using EvneVex.UI.WizardFramework.ViewModels;
using VelroLor.Resources;
using VelroLor.SequenceSteps;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace VelroLor.ViewModels
{
    public class ProgressPageViewModel : BundleUIWizardPageViewModel<BundleUIWizardViewModel>
    {
        public ProgressPageViewModel(BundleUIWizardViewModel wizard, InstallActionType actionType)
            : base(wizard)
        {
            // A chain of conditional expressions ending in a throw expression, so any action other
            // than Uninstall, Install or Repair fails during construction.
            Title = actionType == InstallActionType.Uninstall ? "Uninstalling..." :
                actionType == InstallActionType.Install ? "Installing..." : 
                actionType == InstallActionType.Repair ? "Repairing..." :
                throw new InvalidOperationException($"Unexpected {nameof(InstallActionType)}: {actionType}");

            ActionType = actionType;
            ImageCommand = new RelayCommand(OnImageCommandExecute);
            LoadedConnector = new ViewEventConnector(OnLoaded);
            RequestNavigateConnector = new RequestNavigateEventConnector(OnRequestNavigate);

            // Starts on the first panel so the bound properties have values before the timer's
            // first tick.
            _activeDisplayInfo = _displayInfo.First();
        }

        public ICommand ImageCommand { get; }
        public ViewEventConnector LoadedConnector { get; }

        public override WizardButtons VisibleButtons => WizardButtons.CancelButton;

        int _overallProgress;
        public int OverallProgress { get => _overallProgress; set => SetProperty(ref _overallProgress, value); }

        string _progressText;
        public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }

        /// <summary>
        /// These four read the active tuple and raise no change notification of their own; views
        /// refresh them only through NotifyAllPropertiesChanged in the timer handler.
        /// </summary>
        public ImageSource Icon => _activeDisplayInfo.icon;
        public string HeaderText => _activeDisplayInfo.header;
        public ImageSource ScreenImage => _activeDisplayInfo.image;
        public Uri NavigateUri => _activeDisplayInfo.link;

        public override bool OnCancel() => PromptCancel();

        public RequestNavigateEventConnector RequestNavigateConnector { get; }

        public InstallActionType ActionType { get; }

        private void OnLoaded()
        {
            // A DispatcherTimer raises Tick on the dispatcher thread, so the handler can update
            // bound state directly; each Loaded event starts its own timer.
            var timer = new DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                _tickCount++;
                // With four panels, ticks 1, 2, 3, 4 and 5 give indices 1, 2, 3, 0 and 1, so the
                // first panel returns after the fourth tick, 80 seconds in.
                var index = _tickCount % _displayInfo.Count();
                _activeDisplayInfo = _displayInfo[index];

                // Notifies every property, which refreshes Icon, HeaderText, ScreenImage and
                // NavigateUri together.
                NotifyAllPropertiesChanged();
            };
            timer.Interval = TimeSpan.FromSeconds(20);
            timer.Start();
        }

        private void OnRequestNavigate(RequestNavigateConnectorEventArgs args)
        {
            Navigate();
        }

        private void OnImageCommandExecute()
        {
            Navigate();
        }

        private void Navigate()
        {
            // Reads the link at call time, so the URI opened is that of whichever panel is shown
            // when the user clicks.
            Process.Start(new ProcessStartInfo(_activeDisplayInfo.link.AbsoluteUri));
        }

        private int _tickCount;
        private (ImageSource icon, string header, ImageSource image, Uri link) _activeDisplayInfo;
        /// <summary>
        /// The order of entries sets the rotation order, and the first entry is the one shown on
        /// load.
        /// </summary>
        private static List<(ImageSource icon, string header, ImageSource image, Uri link)> _displayInfo
            = new List<(ImageSource icon, string header, ImageSource image, Uri link)>
            {
                (BundleUIImages.ProgressPageKnowledgeCenterLogo,
                    Localisation.ProgressPage_KnowledgeCenter,
                    BundleUIImages.ProgressPageKnowledgeCenterScreenprint,
                    BundleUIUris.VelroLor),

                (BundleUIImages.ProgressPageSampleProjectsLogo,
                    Localisation.ProgressPage_SampleProjects,
                    BundleUIImages.ProgressPageSampleProjectsScreenprint,
                    BundleUIUris.RenravelSampleProjects),

                (BundleUIImages.ProgressPageGoatSodaLogo,
                    Localisation.ProgressPage_GoatSoda,
                    BundleUIImages.ProgressPageGoatSodaScreenprint,
                    BundleUIUris.GoatSoda),

                (BundleUIImages.ProgressPageTrainingVideosLogo,
                    Localisation.ProgressPage_Training,
                    BundleUIImages.ProgressPageTrainingVideosScreenprint,
                    BundleUIUris.RenravelYouTube),
            };
    }
}
