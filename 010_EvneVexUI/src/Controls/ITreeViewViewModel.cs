/*
 * Declares a tree view that adds a text filter, a filtered items source and a settable parent
 * evaluator to the items control. The generic form joins this with the typed items control and a
 * rolled-up selection sequence.
 */
using EvneVex.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    public interface ITreeViewViewModel
        : IItemsControlViewModel,
          IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable
    {
        string Filter { get; set; }
        IFilteredItemsSource FilteredItems { get; }
        /// <summary>
        /// This is a settable function from an object to a sequence of objects, so callers can
        /// replace it at run time.
        /// </summary>
        Func<object, IEnumerable<object>> FilterParentEvaluator { get; set; }
    }

    /// <summary>
    /// Requiring ITreeNodeViewModel&lt;TNode&gt; also meets the IItemViewModel&lt;TNode&gt;
    /// constraint that IItemsControlViewModel&lt;TNode&gt; needs, because the node interface
    /// derives from it.
    /// </summary>
    public interface ITreeViewViewModel<TNode>
        : ITreeViewViewModel,
          IItemsControlViewModel,
          IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable,
          IItemsControlViewModel<TNode>
        where TNode : ITreeNodeViewModel<TNode>
    {
        IEnumerable<TNode> SelectedItemsRollup { get; }
    }
}
