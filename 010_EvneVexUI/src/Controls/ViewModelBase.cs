using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using EvneVex.UI.Behaviors;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Base class <see cref="IViewModel"/> implementations.
    /// </summary>
    public abstract class ViewModelBase : IViewModel
    {
        private bool _isDragSource;
        private bool _isDragTarget;
        private bool _allowDirectDrop;
        private bool _allowPositionalDrop;
        private bool _isContextMenuShown;

        // UI State
        private bool _loadUIStateEnabled;

        private bool _isDisposed;

        public event EventHandler Disposed;

        /// <summary>
        /// Connectors are created before the drop flags are set, so they exist for any view binding
        /// straight after construction.
        /// </summary>
        protected ViewModelBase()
        {
            BringIntoViewConnector = new BringIntoViewActionConnector();
            ClipboardChangedConnector = new ViewEventConnector(OnClipboardChanged);
            EscapeKeyPressedConnector = new ViewEventConnector(OnEscapeKeyPressed);
            KeyPressedConnector = new KeyPressedEventConnector(OnKeyPressed);
            FocusConnector = new FocusActionConnector();
            IsKeyboardFocusedConnector = new ViewFuncConnector<bool>();
            IsKeyboardFocusWithinConnector = new ViewFuncConnector<bool>();
            TargetLoadedConnector = new ViewEventConnector(OnTargetLoaded);
            TargetUnloadedConnector = new ViewEventConnector(OnTargetUnloaded);

            // Direct drop starts enabled and positional drop disabled; the view must support
            // positional drop before enabling it.
            AllowDirectDrop = true;
            AllowPositionalDrop = false;
        }

        #region Drag/Drop/Clipboard/Keyboard Support

        public BringIntoViewActionConnector BringIntoViewConnector { get; }
        public ViewEventConnector ClipboardChangedConnector { get; }
        public ViewEventConnector EscapeKeyPressedConnector { get; }
        public KeyPressedEventConnector KeyPressedConnector { get; }
        public FocusActionConnector FocusConnector { get; }
        public ViewFuncConnector<bool> IsKeyboardFocusedConnector { get; }
        public ViewFuncConnector<bool> IsKeyboardFocusWithinConnector { get; }
        public ViewEventConnector TargetLoadedConnector { get; }
        public ViewEventConnector TargetUnloadedConnector { get; }

        private object PendingUIState { get; set; }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// Determines whether or not the view model can be dropped on directly.
        /// </summary>
        public virtual bool AllowDirectDrop
        {
            get => _allowDirectDrop;
            set => SetProperty(ref _allowDirectDrop, value);
        }

        /// <summary>
        /// Determines whether or not positional drop is allowed. View must support positional drop.
        /// </summary>
        public virtual bool AllowPositionalDrop
        {
            get => _allowPositionalDrop;
            set => SetProperty(ref _allowPositionalDrop, value);
        }

        public virtual bool IsDragSource
        {
            get => _isDragSource;
            protected set => SetProperty(ref _isDragSource, value);
        }

        public virtual bool IsDropTarget
        {
            get => _isDragTarget;
            protected set => SetProperty(ref _isDragTarget, value);
        }

        public bool LoadUIStateEnabled
        {
            get => _loadUIStateEnabled;
            set
            {
                SetProperty(ref _loadUIStateEnabled, value);

                // A state that arrived while loading was disabled is applied once loading is
                // enabled, then discarded.
                if (_loadUIStateEnabled && PendingUIState != null)
                {
                    LoadUIState(PendingUIState);
                    PendingUIState = null;
                }
            }
        }

        /// <summary>
        /// Throws only when the connector is null; otherwise the answer comes from whatever view
        /// bound it.
        /// </summary>
        public bool IsKeyboardFocused => (IsKeyboardFocusedConnector ??
                                          throw new InvalidOperationException(
                                              $"Cannot call {nameof(IsKeyboardFocused)} without binding the {nameof(IsKeyboardFocusedConnector)}.")).Execute();

        public bool IsKeyboardFocusWithin => (IsKeyboardFocusWithinConnector ??
                                              throw new InvalidOperationException(
                                                  $"Cannot call {nameof(IsKeyboardFocusWithin)} without binding the {nameof(IsKeyboardFocusWithinConnector)}.")).Execute();

        public virtual bool IsContextMenuShown
        {
            get => _isContextMenuShown;
            set => SetProperty(ref _isContextMenuShown, value);
        }

        protected virtual IEnumerable<ITextBoxViewModel> GetAllTextBoxViewModels()
        {
            // The reflected getters are cached per concrete type, but invoked fresh on every call,
            // so the current property values are read each time.
            return MapTypeToTextBoxViewModelGetterMethods.GetOrAdd(GetType(), t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => typeof(ITextBoxViewModel).IsAssignableFrom(p.PropertyType))
                    .Select(p => p.GetGetMethod())
                    .ToList())
                .Select(g => g.Invoke(this, null) as ITextBoxViewModel)
                .Where(v => v != null);
        }

        protected virtual bool ValidateAllTextBoxViewModels()
        {
            var valid = true;
            // Disabled text boxes are skipped, so their state never affects the result.
            foreach (var viewModel in GetAllTextBoxViewModels()
                                           .Where(v => v.IsEnabled))
            {
                // The &= avoids short-circuiting so every enabled box runs Validate and can show
                // its own error.
                valid &= viewModel.Validate();
            }

            return valid;
        }

        protected virtual bool AreAllTextBoxViewModelsValid()
        {
            // Unlike ValidateAllTextBoxViewModels this checks disabled boxes too and triggers no
            // validation.
            return GetAllTextBoxViewModels().All(t => t.IsValid);
        }

        protected virtual void SyncAllTextBoxViewModelProvisionalValuesToModelValues()
        {
            var viewModels = GetAllTextBoxViewModels();

            foreach (var viewModel in viewModels)
            {
                viewModel.ResetToModelValue();
            }
        }

        /// <summary>
        /// Invoked when the clipboard changes, i.e. an external action caused the contents of the clipboard to be modified.
        /// </summary>
        protected virtual void OnClipboardChanged()
        { }

        /// <summary>
        /// Invoked when the escape key is pressed. Although this is sometimes handled by the view, some
        /// scenarios require the view model to implement this.
        /// </summary>
        protected virtual void OnEscapeKeyPressed()
        { }

        protected virtual void OnKeyPressed(KeyPressedConnectorEventArgs args)
        { }

        protected virtual void OnTargetLoaded()
        { }

        protected virtual void OnTargetUnloaded()
        { }

        #endregion

        #region Property Change Notification

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Error => null;

        /// <summary>
        /// Returns null for a property with no stored error or with a cleared one.
        /// </summary>
        public virtual string this[string propertyName] => MapPropertyNamesToValidationErrors.TryGetValue(propertyName, out var error) ? error : null;

        private ConcurrentDictionary<string, string> MapPropertyNamesToValidationErrors { get; } = new ConcurrentDictionary<string, string>();

        #endregion

        [Conditional("DEBUG")]
        private void InitializePropertyNames()
        {
        }

        /// <summary>
        /// Allows subclasses to control whether or not update commands should be visible/movable/editable/deletable.
        /// </summary>
        /// <remarks>
        /// This should not be the only gate that gives this control. It's here just to allow subclasses to provide a centralized
        /// place to new up a single descendent of this inteface and allow people to call into it.
        /// </remarks>
        public virtual bool CommandsEnabled => !IsDisposed;

        #region Property Notification

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses object.Equals, so a value equal to the current one raises no notification and
            // returns false.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            NotifyPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Forwards the <see cref="INotifyPropertyChanged.PropertyChanged"/> event from a delegate object
        /// to receivers of this object's <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="delegatee">Observer of the <paramref name="delegatee"/>'s change events.</param>
        protected void ForwardEventsFor(INotifyPropertyChanged delegatee)
        {
            // The handler is never removed, so this object stays subscribed as long as the
            // delegatee lives.
            delegatee.PropertyChanged += (s, e) => { NotifyPropertyChanged(e.PropertyName); };
        }

        /// <summary>
        /// Notifies clients that all properties should be refreshed on this <see cref="IViewModel"/>.
        /// </summary>
        public void NotifyAllPropertiesChanged()
        {
            // Notifies this object first, then each non-null text box property.
            OnNotifyAllPropertiesChanged();

            var fields = GetAllTextBoxViewModels();
            foreach (var field in fields)
            {
                field.NotifyAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Notifies clients that all properties should be refreshed on this <see cref="IViewModel"/>.
        /// </summary>
        protected virtual void OnNotifyAllPropertiesChanged()
        {
            // A null property name tells WPF bindings that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnNotifyPropertyChanged(propertyName);
        }

        protected virtual void OnNotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Base implementation stores the validation error in <see cref="MapPropertyNamesToValidationErrors"/> and does nothing.
        /// Subclasses can override this to, for example, inject this error into a <see cref="ModelExceptionContentPresenter"/>.
        /// </summary>
        protected virtual void SetValidationError(string error, [CallerMemberName] string propertyName = null)
        {
            // Clearing stores null rather than removing the key; the indexer still returns null
            // for it.
            MapPropertyNamesToValidationErrors[propertyName] = error;
        }

        protected virtual void ClearValidationError([CallerMemberName] string propertyName = null)
        {
            SetValidationError(null, propertyName);
        }

        #endregion

        #endregion

        #region UI State

        /// <summary>
        /// While loading is disabled only the latest state is kept; earlier pending states are
        /// replaced.
        /// </summary>
        public void LoadUIState(object state)
        {
            if (LoadUIStateEnabled)
            {
                LoadUIStateCore(state);
                PendingUIState = null;
            }
            else
            {
                PendingUIState = state;
            }
        }

        protected virtual void LoadUIStateCore(object state)
        {
        }

        public virtual object SaveUIState()
        {
            return null;
        }

        #endregion

        #region IDropTargetViewModel Abstract Methods

        /// <summary>
        /// Invoked when this object is targeted for a drop and the effects were determined to be <see cref="EvneVexDragDropEffects.Copy"/>.
        /// See remarks for more information.
        /// </summary>
        /// <remarks>
        /// Normally, the view's IViewModel should check the effect when implementing this function
        /// but this provides an explicit handler for the 'Copy' feedback.
        /// </remarks>
        public virtual void CopyData(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Invoked when this object is targeted for a drop and the effects were determined to be <see cref="EvneVexDragDropEffects.Link"/>.
        /// See remarks for more information.
        /// </summary>
        /// <remarks>
        /// Normally, the view's IViewModel should check the effect when implementing this function
        /// but this provides an explicit handler for the 'Link' feedback.
        /// </remarks>
        public virtual void LinkData(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Invoked when this object is targeted for a drop and the effects were determined to be <see cref="EvneVexDragDropEffects.Move"/>.
        /// See remarks for more information.
        /// </summary>
        /// <remarks>
        /// Normally, the view's IViewModel should check the effect when implementing this function
        /// but this provides an explicit handler for the 'Move' feedback.
        /// </remarks>
        public virtual void MoveData(IDropInfo dropInfo)
        {
        }

        #endregion

        #region EvneVex.UI.Behaviors.IDropTargetViewModel Contract Overridable Helper

        /// <summary>
        /// Ctrl+Shift gives Link, Ctrl alone gives Copy, and anything else, Shift alone included,
        /// gives Move.
        /// </summary>
        protected static EvneVexDragDropEffects GetDragEffectsFromKeyStates()
        {
            var effects = EvneVexDragDropEffects.Move;
            var ctrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            var shiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            if (ctrlPressed && shiftPressed)
            {
                effects = EvneVexDragDropEffects.Link;
            }
            else if (ctrlPressed)
            {
                effects = EvneVexDragDropEffects.Copy;
            }

            return effects;
        }

        #endregion

        #region IServiceProvider Contract

        public virtual object GetService(Type serviceType)
        {
            return null;
        }

        #endregion

        #region IViewModel Contract

        public virtual void BringIntoView()
        {
            // The null checks cover derived constructors that run before a connector exists.
            BringIntoViewConnector?.Execute(new BringIntoViewConnectorActionArgs());
        }

        public virtual void Focus()
        {
            FocusConnector?.Execute(new FocusConnectorActionArgs());
        }

        public virtual EvneVexDragDropEffects GetAllowedDragEffects()
        {
            return EvneVexDragDropEffects.None;
        }

        public virtual IDataObject GetDragData()
        {
            // Any view model that reports drag effects other than None must override this, or
            // starting a drag throws.
            throw new NotImplementedException($"{GetType().Name} initiated a drag operation but does not override IDragSourceViewModel.GetDragData.");
        }

        public virtual object GetViewModelForDragVisualization()
        {
            return null;
        }

        public virtual void GiveDragFeedback(EvneVexGiveFeedbackEventArgs e)
        {
            // no default behavior
        }

        public virtual void QueryContinueDrag(EvneVexQueryContinueDragEventArgs e)
        {
            // no default behavior
        }


        /// <summary>
        /// Invoked when a drag operation is deemed to have successfully completed with a resolved drag drop effect of <see cref="EvneVexDragDropEffects.Copy"/>.
        /// </summary>
        public virtual void DragCopyCompleted(System.Collections.IEnumerable sourceItems)
        {
            // no default behavior
        }

        /// <summary>
        /// Invoked when a drag operation is deemed to have successfully completed with a resolved drag drop effect of <see cref="EvneVexDragDropEffects.Link"/>.
        /// </summary>
        public virtual void DragLinkCompleted(System.Collections.IEnumerable sourceItems)
        {
            // no default behavior
        }

        /// <summary>
        /// Invoked when a drag operation is deemed to have successfully completed with a resolved drag drop effect of <see cref="EvneVexDragDropEffects.Move"/>.
        /// </summary>
        public virtual void DragMoveCompleted(System.Collections.IEnumerable sourceItems)
        {
            // no default behavior
        }

        /// <summary>
        /// Invoked when a drag operation was canceled.
        /// </summary>
        public virtual void DragCancelled()
        {
            // no default behavior
        }

        /// <summary>
        /// Called when the dragged item enters the item associated with this view model.
        /// </summary>
        public virtual void DragEnter(IDropInfo dropInfo)
        {
            // no default behavior
        }

        /// <summary>
        /// Called when the dragged item leaves the item associated with this view model.
        /// </summary>
        public virtual void DragLeave(IDropInfo dropInfo)
        {
            // no default behavior
        }

        /// <summary>
        /// Called when the dragged item is still moving over top of the item associated with the view model.
        /// </summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            // By default, drag/drop move/copy operations are not allowed.
            // custom view models should override this if this behavior is to change.
            dropInfo.Effects = EvneVexDragDropEffects.None;
            // Handled stops other handlers from replacing the None effect set above.
            dropInfo.Handled = true;
        }

        /// <summary>
        /// Called when the item associated with this view model is dropped upon.
        /// </summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            // Only Move, Copy and Link are dispatched; None or a combined flag value throws.
            switch (dropInfo.Effects)
            {
                case EvneVexDragDropEffects.Move:
                    MoveData(dropInfo);
                    break;

                case EvneVexDragDropEffects.Copy:
                    CopyData(dropInfo);
                    break;

                case EvneVexDragDropEffects.Link:
                    LinkData(dropInfo);
                    break;

                default:
                    throw new InvalidOperationException(
                        $"{GetType().Name} received invalid {nameof(EvneVexDragDropEffects)} '{dropInfo.Effects}'.");
            }

            // Reached only after a successful dispatch, since invalid effects throw first.
            dropInfo.Handled = true;
        }

        #endregion

        #region IDisposable Contract

        public bool IsDisposed
        {
            get => _isDisposed;
            private set => SetProperty(ref _isDisposed, value);
        }

        public void Dispose()
        {
            // Repeat calls do nothing; DisposeCore runs and Disposed fires at most once.
            if (!IsDisposed)
            {
                DisposeCore();
                // IsDisposed is set after DisposeCore, so derived cleanup still sees
                // CommandsEnabled as true.
                IsDisposed = true;
                Disposed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void DisposeCore()
        {
        }

        #endregion

        /// <summary>
        /// Shared across all instances and threads; the concurrent dictionary lets several view
        /// models fill it at once.
        /// </summary>
        private static ConcurrentDictionary<Type, IList<MethodInfo>> MapTypeToTextBoxViewModelGetterMethods { get; } = new ConcurrentDictionary<Type, IList<MethodInfo>>();
    }
}
