/*
 * Declares the contract for one item shown in an items control. The non-generic IItemViewModel
 * bundles the view-model, persistence, drag-and-drop, error, disposal and label-editing interfaces
 * with read-only capability flags. IItemViewModel<TItem> narrows the owner link to a typed
 * control, and its self-referencing constraint makes TItem the implementing item type itself.
 */
using EvneVex.UI.Behaviors;
using EvneVex.UI.Controls;
using Microsoft.VisualStudio.Imaging.Interop;
using System;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    public interface IItemViewModel
        : IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable,
          IEditableLabelHostViewModel,
          IEditableContentControlViewModel
    {
        bool AllowEmptyNewEntries { get; set; }
        bool IsReadOnly { get; }
        ImageMoniker Icon { get; }
        string GetPersistenceId();
        string ItemId { get; }
        /// <summary>
        /// This is a settable back-reference to the owning control. The generic interface hides it
        /// with a typed property declared with new, so an implementer must supply both.
        /// </summary>
        IItemsControlViewModel ItemsControl { get; set; }
        EditableLabelViewModel Label { get; }
        bool CanExecuteEditCommand { get; }
        bool CanExecuteSingleItemCommand { get; }
        bool CanExecuteSingleItemEditCommand { get; }
        bool CanCopy { get; }
        bool CanCut { get; }
        bool CanDelete { get; }
        bool CanDrag { get; }
        bool CanPaste { get; }
        bool CanRename { get; }
        /// <summary>
        /// Unlike the read-only Can* flags, this flag has a setter, so code outside the item can
        /// change it.
        /// </summary>
        bool IsCutPending { get; set; }
        
        bool IsGrayedOut { get; }
        ViewEventConnector MouseDoubleClickConnector { get; }
        ViewEventConnector MouseSingleClickConnector { get; }
        int SortPriority { get; }
    }

    /// <summary>
    /// TItem must be the implementing type itself, as in class FileNode :
    /// IItemViewModel&lt;FileNode&gt;, so typed members give back FileNode rather than the base
    /// interface.
    /// </summary>
    public interface IItemViewModel<TItem>
        : IItemViewModel,
          IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable,
          IEditableLabelHostViewModel,
          IEditableContentControlViewModel
        where TItem : IItemViewModel<TItem>
    {
        new IItemsControlViewModel<TItem> ItemsControl { get; set; }
    }
}
