/*
 * Declares the contract for a control that holds items. The non-generic IItemsControlViewModel
 * exposes the items, a sort comparer, a lock object and the selection entry points.
 * IItemsControlViewModel<TItem> adds typed items, typed selection and a selection-changed event.
 * TreeSelectionAction names the kinds of selection change.
 */
using EvneVex.UI.Behaviors;
using EvneVex.UI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    public enum TreeSelectionAction
    {
        SingleSelection,

        ExtendSelection,

        ToggleSelection,

        AddToSelection,

        RemoveFromSelection,

        SetAnchorItem
    }

    public interface IItemsControlViewModel
        : IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable
    {
        ChangeSelectionActionConnector ChangeSelectionConnector { get; }
        IReadOnlyItemCollection Items { get; }
        IComparer SortComparer { get; }
        object SyncRoot { get; }

        /// <summary>
        /// Both overloads take the untyped IItemViewModel, so selection can be changed through the
        /// non-generic interface without knowing TItem.
        /// </summary>
        void ChangeSelection(IEnumerable<IItemViewModel> items);
        void ChangeSelection(IItemViewModel item);
        void OnInitialized();
        void SetClipboardDataFromCurrentSelection(bool isDataCut);
    }

    public interface IItemsControlViewModel<TItem>
        : IItemsControlViewModel,
          IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable
        where TItem : IItemViewModel<TItem>
    {
        event EventHandler<ItemsControlSelectedItemsChangedEventArgs<TItem>> SelectedItemsChanged;

        /// <summary>
        /// This hides the untyped Items with IItemCollection&lt;TItem&gt;, while code holding only
        /// IItemsControlViewModel still sees IReadOnlyItemCollection.
        /// </summary>
        new IItemCollection<TItem> Items { get; }

        TItem SelectedItem { get; }

        IList<TItem> SelectedItems { get; }
    }
}
