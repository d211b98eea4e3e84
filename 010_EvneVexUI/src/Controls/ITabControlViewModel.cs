/*
 * Declares a tab control: a typed items control whose items are tabs, with a settable selected
 * tab.
 */
namespace EvneVex.UI.Controls
{
    public interface ITabControlViewModel<TItem>
        : IItemsControlViewModel<TItem>
        where TItem : ITabItemViewModel<TItem>
    {
        TItem SelectedTab { get; set; }
    }
}
