namespace Renravel.UI.Common.UserControls
{
    using System;
    using System.ComponentModel;

    using static System.StringComparer;

    /// <summary>
    /// Defines a view model class used to track <see cref="INotifyPropertyChanged"/> events for a collection of
    /// available properties associated with a <see cref="IModelDefinition"/>.
    /// </summary>
    public class PropertyColumn : INotifyPropertyChanged
    {
        private string _propertyName;
        private bool _isEnumerationDescription;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the name of the associated property.
        /// </summary>
        public string PropertyName
        {
            get => this._propertyName;
            set
            {
                // Ordinal comparison, so a change of case alone counts as a change and raises the
                // event.
                if (string.Equals(this._propertyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._propertyName = value;
                this.OnPropertyChanged(nameof(this.PropertyName));
            }
        }

        public bool IsEnumerationDescription
        {
            get => this._isEnumerationDescription;
            set
            {
                if (this._isEnumerationDescription == value)
                {
                    return;
                }

                this._isEnumerationDescription = value;
                this.OnPropertyChanged(nameof(this.IsEnumerationDescription));
            }
        }

        /// <inheritdoc/>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied by the null-conditional, so unsubscribing during the call
            // cannot cause a null dereference.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
