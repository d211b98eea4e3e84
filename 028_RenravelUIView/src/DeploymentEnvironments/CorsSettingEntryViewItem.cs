/*
 * Represents one CORS origin row in an editable list and raises PropertyChanged when Origin or
 * IsPlaceHolder changes, so bound UI refreshes. A row is either a real entry built from an origin
 * string or a blank placeholder built with no arguments. HasChanges is computed on each read by
 * comparing Origin against OriginalOrigin, which the caller supplies as the baseline.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.DeploymentEnvironments
{
    public class CorsSettingEntryViewItem : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// IsPlaceHolder is already false by default, so that assignment returns early and raises
        /// nothing. OriginalOrigin is not set here and stays null until a caller assigns it.
        /// </summary>
        public CorsSettingEntryViewItem(string origin)
        {
            IsPlaceHolder = false;

            Origin = origin;
        }

        /// <summary>
        /// Placeholder row: Origin stays null.
        /// </summary>
        public CorsSettingEntryViewItem()
        {
            IsPlaceHolder = true;
        }

        #endregion

        #region Private Fields

        private string _origin;
        private string _originalOrigin;
        private bool _isPlaceHolder;

        #endregion

        #region Public Properties

        public string Origin
        {
            get { return _origin; }
            set
            {
                // The comparison is ordinal, so assigning an identical string again raises no
                // event and only an exact character change notifies.
                if (string.Equals(_origin, value, StringComparison.Ordinal))
                    return;

                _origin = value;
                OnPropertyChanged(nameof(Origin));
            }
        }

        /// <summary>
        /// Baseline for HasChanges; its setter raises no PropertyChanged.
        /// </summary>
        public string OriginalOrigin
        {
            get { return _originalOrigin; }
            set { _originalOrigin = value; }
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
                // Both sides go through CoerceEmptyStringToNull before the ordinal comparison.
                // HasChanges itself never raises PropertyChanged, so bindings see a new value only
                // when they re-read it.
                return !string.Equals(Origin.CoerceEmptyStringToNull(), OriginalOrigin.CoerceEmptyStringToNull());
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Methods

        public override string ToString()
        {
            return $"Origin: {Origin}, OriginalOrigin: {OriginalOrigin}";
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
