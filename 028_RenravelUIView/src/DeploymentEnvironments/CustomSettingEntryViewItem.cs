/*
 * Represents one editable name/value setting row that notifies bound UI when SettingName,
 * CurrentValue or IsPlaceHolder change. The full constructor records the starting name and value
 * as baselines, and HasChanges compares the live pair against them. A parameterless instance is a
 * blank placeholder row. The original name can be reassigned from outside, but the original value
 * is fixed once the constructor has run.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Renravel.UI.View.DeploymentEnvironments
{
    public class CustomSettingEntryViewItem : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Each original copies its property right after that property is set, so the order
        /// matters: the copies read the property, not the argument. Both pairs start out equal.
        /// </summary>
        public CustomSettingEntryViewItem(string settingName, string currentValue)
        {
            IsPlaceHolder = false;

            SettingName = settingName;
            OriginalSettingName = SettingName;
            CurrentValue = currentValue;
            OriginalValue = CurrentValue;
        }

        /// <summary>
        /// Name-only entry: CurrentValue and OriginalValue both start as null.
        /// </summary>
        public CustomSettingEntryViewItem(string settingName)
            : this(settingName, null)
        {
        }

        /// <summary>
        /// Placeholder row: every string stays null.
        /// </summary>
        public CustomSettingEntryViewItem()
        {
            IsPlaceHolder = true;
        }

        #endregion

        #region Private Fields

        private string _settingName;
        private string _originalSettingName;
        private string _currentValue;
        private string _originalValue;
        private bool _isPlaceHolder;

        #endregion

        #region Public Properties

        public string SettingName
        {
            get { return _settingName; }
            set
            {
                // The comparison is ordinal; an identical name raises no event.
                if (string.Equals(_settingName, value, StringComparison.Ordinal))
                    return;

                _settingName = value;
                OnPropertyChanged(nameof(SettingName));
            }
        }

        /// <summary>
        /// Unlike OriginalValue, this baseline has a public setter and raises no notification.
        /// </summary>
        public string OriginalSettingName
        {
            get { return _originalSettingName; }
            set
            {
                _originalSettingName = value;
            }
        }

        public string CurrentValue
        {
            get { return _currentValue; }
            set
            {
                if (string.Equals(_currentValue, value, StringComparison.Ordinal))
                    return;

                _currentValue = value;
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        public string OriginalValue
        {
            get { return _originalValue; }
            // The private setter means only the constructor sets the value baseline, so later
            // edits to CurrentValue never move it.
            private set { _originalValue = value; }
        }

        public bool IsPlaceHolder
        {
            get { return _isPlaceHolder; }
            set
            {
                if (_isPlaceHolder == value)
                    return;

                _isPlaceHolder = value;
                OnPropertyChanged(nameof(IsPlaceHolder));
            }
        }

        public bool HasChanges
        {
            get
            {
                // True if either the name or the value differs from its baseline. Built with
                // ("Timeout", "30") and then given CurrentValue = "60", the second comparison
                // fails and HasChanges is true.
                return !string.Equals(SettingName.CoerceEmptyStringToNull(), OriginalSettingName.CoerceEmptyStringToNull())
                    || !string.Equals(CurrentValue.CoerceEmptyStringToNull(), OriginalValue.CoerceEmptyStringToNull());
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Methods

        public override string ToString()
        {
            return $"SettingName: {SettingName}, CurrentValue: {CurrentValue}, OriginalValue: {OriginalValue}";
        }

        #endregion

        #region Protected Methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
