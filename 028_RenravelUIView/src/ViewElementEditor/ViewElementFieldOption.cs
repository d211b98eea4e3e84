/*
 * Models one selectable option for a field, pairing a display name with a value, as a bindable
 * object whose setters raise no change events.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementFieldOption : INotifyPropertyChanged
    {
        private string value;

        public string DisplayName { get; set; }

        public string Value
        {
            // A null value reads back as an empty string, and an option with an empty value still
            // counts as complete, since IsComplete checks only DisplayName.
            get { return this.value ?? string.Empty; }
            set { this.value = value; }
        }

        public bool IsComplete => DisplayName.IsNotEmpty();

        #region PropertyChanged
        #pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
        #pragma warning restore 67
        #endregion
    }
}
