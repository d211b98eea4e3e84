/*
 * Declares a tab item: a typed item with a settable link back to its tab control and editable
 * header text.
 */
namespace EvneVex.UI.Controls
{
    public interface ITabItemViewModel<TItem>
        : IItemViewModel<TItem>
        where TItem : ITabItemViewModel<TItem>
    {
        ITabControlViewModel<TItem> TabControl { get; set; }
        string HeaderText { get; set; } 
    }
}
