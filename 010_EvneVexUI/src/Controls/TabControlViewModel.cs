namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines common behavior for a tab control's view model.
    /// </summary>
    public class TabControlViewModel<TItem> : ItemsControlViewModel<TItem>, ITabControlViewModel<TItem> where TItem : ITabItemViewModel<TItem>
    {
        /// <summary>
        /// Gets or sets the selected tab.
        /// </summary>
        public virtual TItem SelectedTab
        {
            get { return this.SelectedItem; }
            set
            {
                // Setting the current tab again does nothing. Otherwise the selection becomes just
                // this one tab.
                if (!Equals(value, this.SelectedItem))
                {
                    this.SelectedItems.Clear();
                    this.SelectedItems.Add(value);
                }
            }
        }
    }
}
