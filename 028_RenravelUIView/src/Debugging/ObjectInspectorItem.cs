/*
 * Base row of the debugger watch tree. Each row knows its parent and owns an observable list of
 * children, and it raises change notifications for its expanded and selected state so a tree view
 * can bind to them two-way. Name and TypeName are empty here, and subclasses override them to
 * describe what the row shows.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    #endregion

    /// <summary>
    /// A row of the debugger's watch tree: its parent, its children and its expanded and selected state.
    /// </summary>
    public class ObjectInspectorItem : INotifyPropertyChanged
    {
        private bool isExpanded;

        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor sets this once. It does not add the item to the parent's Children, so
        /// whoever builds the tree has to do both steps.
        /// </summary>
        public ObjectInspectorItem Parent { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public ObservableCollection<ObjectInspectorItem> Children { [MethodImpl(MethodImplOptions.NoInlining)] get; } = new ObservableCollection<ObjectInspectorItem>();

        /// <summary>
        /// Returns an empty string here so that rows without a subject still bind to something.
        /// </summary>
        public virtual string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return string.Empty;
            }
        }

        public virtual string TypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return string.Empty;
            }
        }

        public virtual bool IsExpanded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.isExpanded;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Returns early when the value is unchanged, so a two-way binding that writes back
                // the same value raises no further notification.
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
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.isSelected;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Uses the same equality guard as IsExpanded, so setting the current value does
                // nothing.
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectInspectorItem(ObjectInspectorItem parent)
        {
            this.Parent = parent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers this does nothing; otherwise it passes the property name the
            // caller gave.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
