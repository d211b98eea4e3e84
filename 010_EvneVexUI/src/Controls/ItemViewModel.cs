using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvneVex.Utility;
using EvneVex.UI.Behaviors;
using EvneVex.UI.Extensions;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Threading;
using Microsoft;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// A base implementation for most IItemViewModel implementations.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{GetLabelText()}")]
    public abstract class ItemViewModel<TItem> : ViewModelBase, IItemViewModel<TItem> where TItem : IItemViewModel<TItem>
    {
        #region Fields

        /// <summary>
        /// Sort priority used when a derived item does not override SortPriority; SortPriority
        /// below returns the same value of 100.
        /// </summary>
        public const int DefaultSortPriority = 100;

        private bool _isSelected;
        private ImageMoniker _icon;
        private EditableLabelViewModel _label;
        private bool _isCutPending;

        #endregion

        #region Initializers

        public abstract string GetLabelText();

        public static IComparer SortByLabelComparer => ItemsControlViewModel<TItem>.SortByLabelComparer;

        /// <summary>
        /// New items get a fresh braced GUID string as ItemId, so two items built this way never
        /// share an id even with identical labels.
        /// </summary>
        protected ItemViewModel(IItemsControlViewModel<TItem> itemsControl, bool isTentativeNewEntry) : this(itemsControl, isTentativeNewEntry, Guid.NewGuid().ToString("B"))
        {}

        protected ItemViewModel(IItemsControlViewModel<TItem> itemsControl, bool isTentativeNewEntry, string itemId)
        {
            this.ItemsControl = itemsControl;
            this.IsTentativeNewEntry = isTentativeNewEntry;
            this.ItemId = itemId;

            // Items accept positional drops (before or after) by default but not drops directly
            // onto them; derived items can change either flag.
            this.AllowDirectDrop = false;
            this.AllowPositionalDrop = true;

            this.MouseDoubleClickConnector = new ViewEventConnector(this.OnMouseDoubleClick);
            this.MouseSingleClickConnector = new ViewEventConnector(this.OnMouseSingleClick);
        }

        #endregion

        #region ViewEventConnectors

        public ViewEventConnector MouseDoubleClickConnector
        {
            get;
        }

        public ViewEventConnector MouseSingleClickConnector
        {
            get;
        }

        #endregion

        #region Validation

        protected ITextValidationResult LabelValidationResult
        {
            get;
            private set;
        }

        /// <summary>
        /// The LabelText is a provisional value that the user has typed
        /// in but is not yet committed to the model.
        /// </summary>
        private string ProvisionalLabelText
        {
            get;
            set;
        }

        #endregion

        #region CanExecuteXXX

        /// <summary>
        /// Item commands are disabled while the label is in edit mode, so Copy or Delete cannot run
        /// against a half-typed name.
        /// </summary>
        public override bool CommandsEnabled => base.CommandsEnabled && !Label.IsInEditMode;

        public virtual bool CanExecuteEditCommand => CommandsEnabled && !IsReadOnly;

        /// <summary>
        /// Returns true if this node can be acted upon. This is a common occurrence, as the
        /// context menu often doesn't care about direct item selections.
        /// A class overriding this member should always return the base value.
        /// </summary>
        public virtual bool CanExecuteSingleItemCommand => CommandsEnabled && ItemsControl.SelectedItems.Count == 1;

        /// <summary>
        /// A common case for requiring editing to acted upon.
        /// </summary>
        public virtual bool CanExecuteSingleItemEditCommand => CanExecuteSingleItemCommand && !IsReadOnly;

        #endregion

        #region IClipboardSupport

        /// <summary>
        /// Copy is allowed when no drag is in progress on this item or its control, or, during a
        /// drag, only if the item opts in through CanDrag.
        /// </summary>
        public virtual bool CanCopy =>
            CommandsEnabled && (!IsDragSource && !ItemsControl.IsDragSource || CanDrag);

        public virtual bool CanDrag => false;

        /// <summary>
        /// Cut is copy followed by delete, so it needs both permissions.
        /// </summary>
        public virtual bool CanCut => CanCopy && CanDelete;

        public virtual bool CanPaste => this.CanExecuteSingleItemCommand;

        #endregion

        #region IItemViewModelCommands

        /// <summary>
        /// Every item in the deletion selection must be editable; an empty selection yields true
        /// because All over nothing is true.
        /// </summary>
        public virtual bool CanDelete => this.GetDeletionSelection().OfType<ItemViewModel<TItem>>().All(n => n.CanExecuteEditCommand);

        protected virtual IEnumerable<TItem> GetDeletionSelection() => ItemsControl.SelectedItems;

        public virtual bool CanRename => CanExecuteSingleItemEditCommand;

        #endregion

        #region ViewModelBase

        protected override void OnNotifyAllPropertiesChanged()
        {
            // The label is notified before the base raises its own notifications, so label
            // bindings are current when the other properties refresh.
            NotifyLabelChanged();

            base.OnNotifyAllPropertiesChanged();
        }

        protected void NotifyLabelChanged()
        {
            Label.NotifyAllPropertiesChanged();
        }

        public override void BringIntoView()
        {
            // The connector is optional; when the view has not attached one, the call does
            // nothing.
            string itemPath = GetItemPath();
            ItemsControl.BringIntoViewConnector?.Execute(new BringIntoViewConnectorActionArgs(itemPath));
        }

        public override void Focus()
        {
            string itemPath = GetItemPath();
            ItemsControl.FocusConnector?.Execute(new FocusConnectorActionArgs(itemPath));
        }

        /// <summary>
        /// Derived classes can override this to handle the case in which the fully-qualified item path
        /// is different from the simple ItemId. Typically the derived class would override with
        /// something like <c>return ItemsControl.GetItemPath(this);</c> where GetItemPath on
        /// the ItemsControl looks is defined to iterate up to the direct parent.
        /// </summary>
        protected virtual string GetItemPath() => ItemId;

        /// <summary>
        /// Method invoked from MouseDoubleClickConnector.Execute.
        /// Derived classes should override this to handle the specialized
        /// case while setting the MouseDoubleClickConnector.ShouldInvokePlatformClickPrimitive value
        /// to false.
        /// </summary>
        protected virtual void OnMouseDoubleClick()
        {
        }

        /// <summary>
        /// Method invoked from MouseSingleClickConnector.Execute.
        /// </summary>
        protected virtual void OnMouseSingleClick()
        {
        }

        #endregion

        #region IItemViewModel

        public bool AllowEmptyNewEntries
        {
            get; set;
        }


        public bool IsTentativeNewEntry
        {
            get; private set;
        }

        public string ItemId { get; }

        /// <summary>
        /// Text to use for entering an item name.
        /// The default implementation returns the same value as GetLabelText().
        /// </summary>
        public virtual string GetEditLabelText() => GetLabelText();

        public virtual bool IsReadOnly => false;

        public virtual bool IsEditOnDoubleClickEnabled => false;

        /// <summary>
        /// The flag is mirrored onto the owning control so control-level commands see that a
        /// context menu is open for one of its items.
        /// </summary>
        public override bool IsContextMenuShown
        {
            get => base.IsContextMenuShown;
            set
            {
                base.IsContextMenuShown = value;
                ItemsControl.IsContextMenuShown = value;
            }
        }

        public bool IsCutPending
        {
            get => _isCutPending;
            set => this.SetProperty(ref _isCutPending, value);
        }

        public virtual bool IsGrayedOut => false;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.SetProperty(ref _isSelected, value);
        }

        public bool IsInView
        {
            get; set;
        }

        public ImageMoniker Icon
        {
            get => _icon;
            set => this.SetProperty(ref _icon, value);
        }

        /// <summary>
        /// Returns the item's string identity for persistence purposes.
        /// This value is used by persistence mechanisms; it's not obfuscated
        /// to a different value, so says it may show up in the Output window and the registry.
        /// Hence it should be user-friendly and remain consistent across item additions and deletions.
        /// </summary>
        /// <remarks>
        /// The Label.Text value is returned by default.
        /// </remarks>
        public virtual string GetPersistenceId() => Label.Text;

        /// <summary>
        /// Contains the label behavior.
        /// </summary>
        public EditableLabelViewModel Label => _label ?? throw new InvalidOperationException("Must call InitializeLabel before accessing the Label property.");

        /// <summary>
        /// Name of the kind of entity being renamed, for use in label edit messages; empty by
        /// default.
        /// </summary>
        protected virtual string LabelEditEntityName => string.Empty;

        #endregion

        #region IPropertyGridItem

        IItemsControlViewModel IItemViewModel.ItemsControl
        {
            get => this.ItemsControl;
            set => this.ItemsControl = (IItemsControlViewModel<TItem>) value;
        }

        // ReSharper disable once InconsistentNaming
        public IItemsControlViewModel<TItem> ItemsControl
        {
            get; set;
        }

        /// <summary>
        /// Same value as DefaultSortPriority.
        /// </summary>
        public virtual int SortPriority => 100;

        #endregion

        #region Label editing

        /// <summary>
        /// Common initializer for setting up the label and enforcing virtual method calls in the constructor.
        /// </summary>
        public virtual void InitializeLabel()
        {
            // Must run after construction, since EditableLabelViewModel receives this item and may
            // call its virtual members; Label throws until this has been called.
            _label = new EditableLabelViewModel(this);
        }

        public ITextValidationResult ValidateLabel(string text)
        {
            // Text is trimmed before validation and storage, so "  a  " is validated and committed
            // as "a". A null text throws here.
            ProvisionalLabelText = text.Trim();

            LabelValidationResult = OnValidateLabel(ProvisionalLabelText);

            return LabelValidationResult;
        }

        /// <summary>
        /// Null means the text is accepted with no validation result.
        /// </summary>
        protected virtual ITextValidationResult OnValidateLabel(string text)
        {
            return null;
        }

        /// <summary>
        /// Handles the situation in which the label was in edit mode and the user pressed
        /// Escape or to an operation other than EndLabelEdit (e.g. pressed Copy or
        /// triggered another right-click context menu command.
        /// </summary>
        public virtual Task OnLabelValidationErrorAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnItemAdded(ITextValidationResult result, string text)
        {
        }

        protected virtual void OnLabelUpdated(ITextValidationResult result, string text)
        {
        }

        /// <summary>
        /// A callback method invoked when adding a tentative new item is canceled.
        /// <para/>The default implementation just removes the item from the items control.
        /// </summary>
        public virtual void OnAfterCancelAdd()
        {
            // The double cast through object is needed because the compiler cannot convert this
            // class to TItem directly.
            ItemsControl.Items.Remove((TItem)(object)this);
        }

        void IEditableContentControlViewModel.AfterCancelEdit()
        {
            // Clearing the flag before the callback keeps a second cancel or end from handling the
            // same pending add again.
            if (IsTentativeNewEntry)
            {
                IsTentativeNewEntry = false;

                OnAfterCancelAdd();
            }
            AfterEndOrCancelEdit();
        }

        void IEditableContentControlViewModel.AfterEndEdit()
        {
            if (IsTentativeNewEntry)
            {
                IsTentativeNewEntry = false;

                OnItemAdded(LabelValidationResult, ProvisionalLabelText);
            }
            else
            {
                // A rename is reported only when the trimmed provisional text differs from the
                // current label; comparison is ordinal and case-sensitive.
                var currentLabel = GetLabelText();
                if (!Equals(ProvisionalLabelText, currentLabel))
                {
                    OnLabelUpdated(LabelValidationResult, ProvisionalLabelText);
                }
            }
            AfterEndOrCancelEdit();
        }

        private void AfterEndOrCancelEdit()
        {
            // The label is reloaded from the model on both commit and cancel, so a rejected or
            // cancelled edit falls back to the stored name.
            Label.ReloadModelValue();

            // When editing a label, the ListViewItem container seemingly gets recycled and the item becomes
            // unselected and keyboard focus is lost. Doing this little trick causes it to get the focus back
            // after things settle down. Better design/implementation would be to control when the TextBox that
            // enters edit mode is released, but this is more of a quick hack.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                // Focus is restored only if this item is still the one selected item once the
                // queued call runs at Render priority.
                if (ItemsControl.SelectedItems.Count == 1 && ReferenceEquals(ItemsControl.SelectedItem, this))
                {
                    Focus();
                }
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// By default this always returns false. Use carefully for temporary operations only, otherwise changes to a transient property
        /// will occur but will not be saved.
        /// </summary>
        public virtual bool SuspendValidation
        {
            get; set;
        }

        #endregion

        #region IEditableContentControlViewModel

        /// <summary>
        /// By default this returns true, unless empty new entries are not allowed and the label text is empty.
        /// </summary>
        public virtual bool ShouldCommit()
        {
            // When empty entries are not allowed, a null, empty or whitespace-only label blocks
            // the commit.
            if (!AllowEmptyNewEntries)
            {
                var inputText = Label.Text;
                return inputText != null && inputText.Trim().Any();
            }
            return true;
        }

        #endregion

        protected override void DisposeCore()
        {
            // The label may be null when InitializeLabel was never called.
            _label?.Dispose();
            base.DisposeCore();
        }
    }
}
