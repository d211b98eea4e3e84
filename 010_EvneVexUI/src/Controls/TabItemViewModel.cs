using System;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines common behavior for tab items.
    /// </summary>
    /// <typeparam name="TItem">Type of tab item that this tab expects.</typeparam>
    public abstract class TabItemViewModel<TItem> : ItemViewModel<TItem>, ITabItemViewModel<TItem> where TItem : ITabItemViewModel<TItem>
    {
        private string _headerText;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabItemViewModel{TItem}"/> class.
        /// </summary>
        /// <param name="tabControl"></param>
        /// <param name="headerText"></param>
        protected TabItemViewModel(ITabControlViewModel<TItem> tabControl, string headerText) : base(tabControl, false)
        {
            // Assigned to the field directly, so no change notification is raised and Label.Text
            // is not touched here; GetLabelText supplies the label instead.
            _headerText = headerText;
        }

        /// <summary>
        /// Gets the containing tab control.
        /// </summary>
        public ITabControlViewModel<TItem> TabControl
        {
            get { return (ITabControlViewModel<TItem>)base.ItemsControl; }
            set { base.ItemsControl = value; }
        }

        /// <summary>
        /// Gets the header text for the tab item. 
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                // Label.Text is assigned on every set, even when SetProperty sees no change.
                base.SetProperty(ref _headerText, value);
                
                // Update the re-naming label as well.
                Label.Text = value;
            }
        }

        /// <inheritdoc/>
        public override string GetLabelText()
        {
            // The label text is always the current header text.
            return _headerText;
        }
    }
}
