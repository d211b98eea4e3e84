/*
 * Models one key/value parameter for a field editor as a bindable object, complete only when
 * IsNotEmpty holds for both the key and the value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementFieldEditorParam : INotifyPropertyChanged
    {
        private string value;

        public string Key { get; set; }

        public string Value
        {
            // A null value reads back as an empty string, so IsComplete always passes IsNotEmpty a
            // string rather than null.
            get { return this.value ?? string.Empty; }
            set { this.value = value; }
        }

        public bool IsComplete => Key.IsNotEmpty() && Value.IsNotEmpty();

        #region PropertyChanged
        #pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
        #pragma warning restore 67
        #endregion
    }
}
