/*
 * Holds a named resolution with width and height for data binding. Each setter raises
 * PropertyChanged only when the value really changes, and the property name is supplied
 * automatically through CallerMemberName.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class ViewResolutionDisplayItem : INotifyPropertyChanged
    {
        private string _name;
        private int    _width;
        private int    _height;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set
            {
                // The ordinal comparison means names that differ only in case still count as a
                // change.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged();
            }
        }

        public int Width
        {
            get => _width;
            set
            {
                if (_width == value)
                {
                    return;
                }
                _width = value;
                OnPropertyChanged();
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                if (_height == value)
                {
                    return;
                }
                _height = value;
                OnPropertyChanged();
            }
        }

        public ViewResolutionDisplayItem(string name, int width, int height)
        {
            // The constructor sets values through the properties. No handler can be attached yet,
            // so these assignments raise no visible events.
            Name = name;
            Height = height;
            Width = width;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
