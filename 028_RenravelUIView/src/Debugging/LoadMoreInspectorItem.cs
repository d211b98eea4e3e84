/*
 * A tree entry that triggers loading of further children. Selecting it calls the supplied action,
 * and Offset holds an integer offset with change notification.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System;
    using System.Runtime.CompilerServices;

    #endregion

    public class LoadMoreInspectorItem : ObjectInspectorItem
    {
        private readonly Action loadMoreAction;

        private bool isSelected;

        private int offset;

        public override bool IsSelected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isSelected;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The action runs only when the entry changes from unselected to selected.
                // Selecting an already selected entry does nothing, so it must be deselected
                // before it can fire again.
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));

                if (this.isSelected && this.loadMoreAction != null)
                {
                    this.loadMoreAction();
                }
            }
        }

        public int Offset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.offset;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.offset == value)
                {
                    return;
                }

                this.offset = value;
                this.OnPropertyChanged(nameof(this.Offset));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadMoreInspectorItem(ObjectInspectorItem parent, int offset, Action loadMoreAction)
            : base(parent)
        {
            this.loadMoreAction = loadMoreAction;
            // Set through the property, so an initial offset of 0 matches the field default and
            // raises no change, while an offset of 20 raises one.
            this.Offset = offset;
        }
    }
}
