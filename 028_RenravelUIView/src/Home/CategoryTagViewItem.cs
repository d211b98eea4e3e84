/*
 * Wraps a taxonomy Tag as a bindable, selectable item that exposes the tag's name and raises
 * PropertyChanged only on real changes.
 */
#region

using System.ComponentModel;
using MiriRa.Taxonomy;

#endregion

namespace Renravel.UI.View.Home
{
    public class CategoryTagViewItem : INotifyPropertyChanged
    {
        private Tag _tag;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public Tag Tag
        {
            get => _tag;
            set
            {
                // Setting an equal tag returns early and raises no events, so a null tag passed in
                // at construction leaves _tag null.
                if (Equals(_tag, value))
                    return;

                _tag = value;

                // Name is computed from Tag, so bindings on Name must also be told to re-read.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Tag));
            }
        }

        public string Name => Tag.TagName;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;

                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public CategoryTagViewItem(Tag tag)
        {
            Tag = tag;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
