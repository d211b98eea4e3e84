using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Dal.Interface;
using MiriRa.Common;
using MiriRa.Refactoring;

namespace Renravel.UI.Common.UserControls.Refactoring
{
    public class RefactoringTargetModelDisplayItem
        : INotifyPropertyChanged
    {
        private IModelDefinition _modelDefinition;
        private IModelDefinitionResource _modelDefinitionResource;
        private string _display;
        private VersionControlStatusInfo _versionControlStatusInfo;
        private ObservableCollection<RefactoringTargetLocationDisplayItem> _targetLocationItems;

        public RefactoringTargetModelDisplayItem()
        {
            // Starts with an empty collection so IsActionable can be evaluated before any targets
            // are assigned. With no location items, All returns true, so an empty item counts as
            // actionable.
            TargetLocationItems = new ObservableCollection<RefactoringTargetLocationDisplayItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This item is available for usage.
        /// </summary>
        public bool IsAvailable => VersionControlStatusInfo.VersionControlStatus.IsAvailable();

        /// <summary>
        /// Indicates that the refactoring operation can
        /// be performed on this model.
        /// </summary>
        public bool IsActionable => TargetLocationItems.All(locationItem => locationItem.RefactoringTargets.All(refactoringTarget => refactoringTarget.IsActionable()));

        /// <summary>
        /// This is locked for another user on the current version control.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                // When offline, the lock flag is reported as it stands, without regard to
                // availability.
                if (IsOffline)
                    return VersionControlStatusInfo.IsLocked;

                return RefactoringAvailability == RefactoringAvailabilityType.WarnAffectsLockedLibrary &&
                       VersionControlStatusInfo.IsLocked;
            }
        }
        
        /// <summary>
        /// Working Offline - the status on Source Control is not known.
        /// </summary>
        public bool IsOffline => VersionControlStatusInfo.IsOffline;

        /// <summary>
        /// A later version of this item exists in version control.
        /// </summary>
        public bool LaterVersionExists => VersionControlStatusInfo.LaterVersionExists;

        /// <summary>
        /// The model definition.
        /// </summary>
        public IModelDefinition ModelDefinition
        {
            get { return _modelDefinition; }
            set
            {
                if (Equals(_modelDefinition, value))
                    return;

                _modelDefinition = value;
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        public IModelDefinitionResource ModelDefinitionResource
        {
            get { return _modelDefinitionResource; }
            set
            {
                if (Equals(_modelDefinitionResource, value))
                    return;

                _modelDefinitionResource = value;
                OnPropertyChanged(nameof(ModelDefinitionResource));
            }
        }

        public string Display
        {
            get { return _display; }
            set
            {
                // Ordinal comparison, so a change that only alters letter case still counts as a
                // change and is announced.
                if (string.Equals(_display, value, StringComparison.Ordinal))
                    return;

                _display = value;
                OnPropertyChanged(nameof(Display));
            }
        }

        /// <summary>
        /// The status on Source Control.
        /// </summary>
        public VersionControlStatusInfo VersionControlStatusInfo
        {
            get { return _versionControlStatusInfo; }
            set
            {
                if (Equals(_versionControlStatusInfo, value))
                    return;

                // Every computed status property reads this object, so each one is re-announced
                // after it is replaced. IsActionable does not depend on it and is not raised here.
                _versionControlStatusInfo = value;
                OnPropertyChanged(nameof(VersionControlStatusInfo));
                OnPropertyChanged(nameof(RefactoringAvailability));
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(IsOffline));
                OnPropertyChanged(nameof(LaterVersionExists));
                OnPropertyChanged(nameof(IsCheckedOutToCurrentUser));
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        /// <summary>
        /// Tests a single flag, so other status flags set alongside CheckedOutByUser do not affect
        /// the result. Like the other status getters, this needs VersionControlStatusInfo to have
        /// been assigned first.
        /// </summary>
        public bool IsCheckedOutToCurrentUser =>
            VersionControlStatusInfo.VersionControlStatus
                .HasFlag(VersionControlStatus.CheckedOutToCurrentUser);

        // The targets that need updating.
        public ObservableCollection<RefactoringTargetLocationDisplayItem> TargetLocationItems
        {
            get { return _targetLocationItems; }
            set
            {
                // Reference comparison, so assigning the same collection raises nothing. Adding or
                // removing items in the current collection raises no notifications from this class
                // either; only replacing the collection refreshes the bindings below.
                if (Equals(TargetLocationItems, value))
                    return;

                // IsLocked depends on RefactoringAvailability, which depends on IsActionable, so
                // all three are re-announced along with the collection.
                _targetLocationItems = value;
                OnPropertyChanged(nameof(IsActionable));
                OnPropertyChanged(nameof(RefactoringAvailability));
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(TargetLocationItems));
            }
        }

        public RefactoringAvailabilityType RefactoringAvailability
        {
            get
            {
                // Unavailable when any target is not actionable, WarnAffectsLockedLibrary when the
                // model is locked, otherwise Automatic.
                if (!IsActionable)
                    return RefactoringAvailabilityType.Unavailable;

                if (VersionControlStatusInfo?.IsLocked == true)
                    return RefactoringAvailabilityType.WarnAffectsLockedLibrary;

                return RefactoringAvailabilityType.Automatic;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
