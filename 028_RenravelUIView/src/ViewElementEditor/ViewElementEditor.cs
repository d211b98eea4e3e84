/*
 * Holds an editor's name and a list of property names as a plain bindable model whose setters
 * assign values without raising PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementEditor : INotifyPropertyChanged
    {
        public string EditorName { get; set; }

        public List<string> Properties { get; set; }

        #region PropertyChanged
        #pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
        #pragma warning restore 67
        #endregion
    }
}
