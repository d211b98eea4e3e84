using System;
using System.ComponentModel;
using EvneVex.UI.Behaviors;
using EvneVex.UI.Controls;

namespace EvneVex.UI
{
    /// <summary>
    /// Common to all view models.
    /// </summary>
    public interface IViewModel : IServiceProvider, IPersistUIState, IDragSourceViewModel, IDropTargetViewModel, INotifyPropertyChanged, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Raised when the view model is disposed so views and owners can release their connectors.
        /// </summary>
        event EventHandler Disposed;

        /// <summary>
        /// When false, views are expected to disable the commands of this view model.
        /// </summary>
        bool CommandsEnabled { get; }

        bool IsDisposed { get; }

        bool IsDropTarget { get; }

        bool IsDragSource { get; }

        BringIntoViewActionConnector BringIntoViewConnector { get; }

        ViewEventConnector ClipboardChangedConnector { get; }

        ViewEventConnector EscapeKeyPressedConnector { get; }

        FocusActionConnector FocusConnector { get; }

        /// <summary>
        /// Gets or sets a value indicating whether a context menu is shown.
        /// This is typically bound to the IsOpen dependency property of the ContextMenu
        /// in the TargetLoaded() method of the view model.
        /// </summary>
        bool IsContextMenuShown { get; set; }

        bool IsKeyboardFocused { get; }

        bool IsKeyboardFocusWithin { get; }

        /// <summary>
        /// Invoked by the view when its target loads or unloads; the view model supplies the
        /// handlers.
        /// </summary>
        ViewEventConnector TargetLoadedConnector { get; }

        ViewEventConnector TargetUnloadedConnector { get; }

        /// <summary>
        /// Brings the target into view.
        /// </summary>
        void BringIntoView();

        /// <summary>
        /// Focuses this view model.
        /// </summary>
        void Focus();

        void NotifyAllPropertiesChanged();

        void NotifyPropertyChanged(string propertyName);
    }
}
