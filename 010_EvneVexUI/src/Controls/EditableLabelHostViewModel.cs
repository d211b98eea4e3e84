using System;
using System.Threading.Tasks;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Base class for <see cref="IEditableLabelHostViewModel"/> implementations.
    /// </summary>
    public abstract class EditableLabelHostViewModel
        : ViewModelBase,
        IEditableLabelHostViewModel
    {
        private EditableLabelViewModel _label;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditableLabelHostViewModel"/> class.
        /// </summary>
        /// <param name="isTentativeNewEntry">
        /// <see langword="true"/> if this view model is a tentative new entry; otherwise <see langword="false"/>.
        /// </param>
        protected EditableLabelHostViewModel(bool isTentativeNewEntry)
            : base()
        {
            this.IsTentativeNewEntry = isTentativeNewEntry;
        }

        /// <inheritdoc/>
        protected override void DisposeCore()
        {
            _label?.Dispose();
         
            base.DisposeCore();
        }

        /// <summary>
        /// Gets any result from the last time <see cref="ValidateLabel"/> was called.
        /// </summary>
        /// <value>
        /// The <see cref="ITextValidationResult"/> on when <see cref="ValidateLabel"/> was last called; otherwise <see langword="null"/>.
        /// </value>
        protected ITextValidationResult LabelValidationResult { get; private set; } = null;

        private string ProvisionalLabelText
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public override bool CommandsEnabled
        {
            get
            {
                // command operations do not interleave well with label editing
                return base.CommandsEnabled && !Label.IsInEditMode;
            }
        }

        /// <inheritdoc/>
        public virtual void OnRename(object sender, EventArgs e)
        {
            Label.IsInEditMode = true;
        }
        
        /// <inheritdoc/>
        protected override void OnNotifyAllPropertiesChanged()
        {
            Label.NotifyAllPropertiesChanged();
            base.OnNotifyAllPropertiesChanged();
        }

        /// <inheritdoc/>
        public bool IsTentativeNewEntry
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public virtual string GetEditLabelText()
        {
            return this.GetLabelText();
        }
               
        /// <inheritdoc/>
        public abstract string GetLabelText();

        /// <inheritdoc/>
        public virtual void InitializeLabel()
        {
            this._label = new EditableLabelViewModel(this);
        }

        /// <inheritdoc/>
        public EditableLabelViewModel Label
        {
            get
            {
                return this._label ?? throw new InvalidOperationException($"Must call {nameof(InitializeLabel)} before accessing the {nameof(Label)} property.");
            }
        }

        /// <inheritdoc/>
        public ITextValidationResult ValidateLabel(string text)
        {
            // The trimmed text is kept so AfterEndEdit can report the exact value that passed
            // validation.
            this.ProvisionalLabelText = text;
            LabelValidationResult = this.OnValidateLabel(text);
            return LabelValidationResult;
        }

        /// <inheritdoc/>
        protected virtual ITextValidationResult OnValidateLabel(string text)
        {
            return null;
        }

        /// <inheritdoc/>
        public virtual Task OnLabelValidationErrorAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when <see langword="this"/> is a tentative new entry and it is successfully committed.
        /// </summary>
        /// <param name="result">The validation result of calling <see langword="this" />.<see cref="EditableLabelHostViewModel.ValidateLabel"/> on <paramref name="text"/>.</param>
        /// <param name="text">The string value associated with the new entry.</param>
        protected virtual void OnItemAdded(ITextValidationResult result, string text)
        {

        }

        /// <summary>
        /// Called when <see langword="this"/> is not a tentative new entry, an edit is committed, and the value associated with the edit is different than its existing value.
        /// </summary>
        /// <param name="result">The validation result of calling <see langword="this" />.<see cref="EditableLabelHostViewModel.ValidateLabel"/> on <paramref name="text"/>.</param>
        /// <param name="text">The string value associated with the label edit.</param>
        protected virtual void OnLabelUpdated(ITextValidationResult result, string text)
        {

        }

        /// <inheritdoc/>
        public virtual void OnAfterCancelAdd()
        {
        }

        /// <inheritdoc/>
        public virtual bool IsEditOnDoubleClickEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Both after-edit paths clear IsTentativeNewEntry first, so a new entry is reported as
        /// added or cancelled once only, then treated as an ordinary item.
        /// </summary>
        void IEditableContentControlViewModel.AfterCancelEdit()
        {
            if(this.IsTentativeNewEntry == true)
            {
                this.IsTentativeNewEntry = false;
                this.OnAfterCancelAdd();
            }

            AfterEndOrCancelEdit();
        }

        void IEditableContentControlViewModel.AfterEndEdit()
        {
            if(this.IsTentativeNewEntry == true)
            {
                this.IsTentativeNewEntry = false;
                this.OnItemAdded(LabelValidationResult, this.ProvisionalLabelText);
            }
            else 
            {
                var label = this.GetLabelText();

                // An existing item is reported as updated only when the validated text differs
                // from the current label text; re-entering the same text raises nothing.
                if(object.Equals(this.ProvisionalLabelText, label) == false)
                {
                    this.OnLabelUpdated(LabelValidationResult, this.ProvisionalLabelText);
                }
            }

            AfterEndOrCancelEdit();
        }

        private void AfterEndOrCancelEdit()
        {
            // Reloading after every end or cancel makes the displayed text fall back to the model
            // value.
            this.Label.ReloadModelValue();
        }

        /// <inheritdoc/>
        public virtual bool SuspendValidation
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual bool ShouldCommit()
        {
            return true;
        }
    }
}
