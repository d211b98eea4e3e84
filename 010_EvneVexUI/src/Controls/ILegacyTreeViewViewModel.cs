using System;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// View model of a legacy tree control (LegacyEvneVexTreeView).
    /// </summary>
    public interface ILegacyTreeViewViewModel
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
    }

    /// <summary>
    /// Typed legacy tree whose items are nodes of type TNode.
    /// </summary>
    public interface ILegacyTreeViewViewModel<TNode>
        : ILegacyTreeViewViewModel,
          IItemsControlViewModel<TNode>
        where TNode : ILegacyTreeNodeViewModel<TNode>
    {
    }
}
