/*
 * Represents one named service endpoint row with three values that notify bound UI. OriginalValue
 * is the value already in place, CurrentValue is the value at construction, and NewValue is the
 * one being edited. HasChanges compares NewValue with CurrentValue only. A parameterless instance
 * is a blank placeholder row.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.DeploymentEnvironments
{
    public class ServiceEndpointEntryViewItem : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// With ("Api", "x", "y"): OriginalValue is "x", CurrentValue is "y" and NewValue is "y".
        /// HasChanges is false until NewValue is edited.
        /// </summary>
        public ServiceEndpointEntryViewItem(string name, string currentValueValue, string newValue)
        {
            IsPlaceHolder = false;

            Name = name;
            OriginalValue = currentValueValue;
            CurrentValue = newValue;
            // Copying CurrentValue makes NewValue start equal to it, so a fresh entry reports no
            // changes.
            NewValue = CurrentValue;
        }

        /// <summary>
        /// The new value is null, so CurrentValue and NewValue both start as null.
        /// </summary>
        public ServiceEndpointEntryViewItem(string name, string currentValueValue)
            : this(name, currentValueValue, null)
        {
        }

        /// <summary>
        /// Placeholder row: every string stays null.
        /// </summary>
        public ServiceEndpointEntryViewItem()
        {
            IsPlaceHolder = true;
        }

        #endregion

        #region Private Fields

        private string _name;
        private string _originalValue;
        private string _currentValue;
        private string _newValue;
        private bool _isPlaceHolder;

        #endregion

        #region Public Properties

        /// <summary>
        /// Name and OriginalValue raise no PropertyChanged when set.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string OriginalValue
        {
            get { return _originalValue; }
            set { _originalValue = value; }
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

        public string NewValue
        {
            get { return _newValue; }
            set
            {
                // The comparison is ordinal; an identical string raises no event.
                if (string.Equals(_newValue, value, StringComparison.Ordinal))
                    return;

                _newValue = value;
                OnPropertyChanged(nameof(NewValue));
            }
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
                // OriginalValue plays no part here. Both sides go through CoerceEmptyStringToNull
                // before the ordinal comparison, and the result is computed on each read without
                // any notification.
                return !string.Equals(NewValue.CoerceEmptyStringToNull(), CurrentValue.CoerceEmptyStringToNull());
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Methods

        public override string ToString()
        {
            return $"Name: {Name}, OriginalValue: {OriginalValue}, CurrentValue: {CurrentValue}, NewValue: {NewValue}";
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
