namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Collections.ObjectModel;
    using System.ComponentModel;

    #endregion

    /// <summary>
    /// A row of the debugger's watch tree: its parent, its children and its expanded and selected state.
    /// </summary>
    public class ObjectInspectorItem : INotifyPropertyChanged
    {
        private bool isExpanded;

        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectInspectorItem Parent { get; }

        public ObservableCollection<ObjectInspectorItem> Children { get; } = new ObservableCollection<ObjectInspectorItem>();

        public virtual string Name => string.Empty;

        public virtual string TypeName => string.Empty;

        public virtual bool IsExpanded
        {
            get => this.isExpanded;
            set
            {
                if (this.isExpanded == value)
                {
                    return;
                }

                this.isExpanded = value;
                this.OnPropertyChanged(nameof(this.IsExpanded));
            }
        }

        public virtual bool IsSelected
        {
            get => this.isSelected;
            set
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));
            }
        }

        public ObjectInspectorItem(ObjectInspectorItem parent)
        {
            this.Parent = parent;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
