/*
 * Models a default value for one named property, plus an explicit flag, as a bindable object whose
 * setters store values without raising change events.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementFieldDefault : INotifyPropertyChanged
    {
        private string defaultValue;

        public string PropertyName { get; set; }

        public bool IsExplicit { get; set; }

        public string DefaultValue
        {
            // A null or unset default reads back as an empty string, and IsComplete ignores the
            // default entirely.
            get { return this.defaultValue ?? string.Empty; }
            set { this.defaultValue = value; }
        }

        public bool IsComplete => PropertyName.IsNotEmpty();

        #region PropertyChanged
        #pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
        #pragma warning restore 67
        #endregion
    }
}
