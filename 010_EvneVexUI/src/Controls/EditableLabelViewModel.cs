using System;
using System.Windows.Threading;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Presentation model for an editable label.
    /// </summary>
    public class EditableLabelViewModel
        : ViewModelBase,
        System.ComponentModel.IEditableObject
    {
        private bool _isInEditMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditableLabelViewModel"/> class.
        /// </summary>
        /// <param name="host">The parent view model.</param>
        public EditableLabelViewModel(IEditableLabelHostViewModel host)
        {
            this.Host = host ?? throw new ArgumentNullException(nameof(host));

            // A tentative new entry starts in edit mode, seeded with its edit text and brought
            // into view so the user can name it immediately.
            this.IsInEditMode = host.IsTentativeNewEntry;

            if(this.IsInEditMode == true)
            {
                this.ProvisionalValue = Host.GetEditLabelText();
                host.BringIntoView();
            }

            this.ReloadModelValue();
        }

        private bool IsFirstValidationInEditCycle
        {
            get;
            set;
        }

        private string ProvisionalValue
        {
            get;
            set;
        }

        private string ModelValueInNonEditMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value specifying whether the label is in edit mode.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the label is in edit mode; otherwise <see langword="false"/>. The default value is <see langword="false"/>.
        /// </value>
        public bool IsInEditMode
        {
            get
            {
                return this._isInEditMode;
            }

            set
            {
                this.SetProperty(ref _isInEditMode, value, nameof(this.IsInEditMode));
            }
        }

        private IEditableLabelHostViewModel Host
        {
            get;
        }

        private IReadOnlyItemCollection ParentItems
        {
            get
            {
                return (this.Host as IItemViewModel)?.ParentItems();
            }
        }

        /// <summary>
        /// Gets the text of the label.
        /// </summary>
        /// <value>
        /// The text of the label.
        /// </value>
        public string Text
        {
            get
            {
                // While editing the provisional value wins; once an edit ends it is set back to
                // null and the model value shows.
                return this.ProvisionalValue ?? this.ModelValueInNonEditMode;
            }

            set
            {
                if(Object.Equals(value, this.ProvisionalValue) == false)
                {
                    this.ProvisionalValue = value;
                    NotifyPropertyChanged(nameof(Text));
                }
            }
        }

        private IDisposable SuspendedChanges
        {
            get;
            set;
        }

        /// <inheritdoc/>
        protected override void OnNotifyAllPropertiesChanged()
        {
            this.ReloadModelValue();
            base.OnNotifyAllPropertiesChanged();
        }

        /// <inheritdoc/>
        public void BeginEdit()
        {
            // Change notifications of the parent collection stay suspended for the whole edit, so
            // re-sorting or refreshing cannot recycle the row being edited; they resume on end or
            // cancel.
            this.SuspendParentCollectionChanges();

            this.IsFirstValidationInEditCycle = true;

            this.Text = this.Host.GetEditLabelText();
        }

        /// <inheritdoc/>
        public void EndEdit()
        {
            this.AfterEndOrCancelEdit();
        }

        /// <inheritdoc/>
        public void CancelEdit()
        {
            this.AfterEndOrCancelEdit();
        }

        private void AfterEndOrCancelEdit()
        {
            this.ProvisionalValue = null;
            this.ModelValueInNonEditMode = this.Host.GetLabelText();
            this.ResumeParentCollectionChanges();
        }

        private string Validate()
        {
            if(this.IsInEditMode == false || this.ProvisionalValue == null)
            {
                return null;
            }

            // The first validation of a cycle comes from BeginEdit loading the current text, so
            // rules are skipped then and an unchanged value shows no error on entry.
            if(this.IsFirstValidationInEditCycle)
            {
                this.IsFirstValidationInEditCycle = false;

                // do not apply any validation rules on the first validation performed during a given edit cycle
                return null;
            }

            if(this.Host.SuspendValidation == true)
            {
                return null;
            }

            var validationResult = this.Host.ValidateLabel(this.ProvisionalValue.Trim());

            // A null result counts as valid; only an explicit IsValid of false starts error
            // handling and returns an error string.
            if (validationResult?.IsValid == false)
            {
                // Suppress notification of validation errors while asynchronous error handling runs.
                this.Host.SuspendValidation = true;

                // Note: If the result is invalid, this implies there is an error and OnLabelValidationErrorAsync must be
                // called to handle that error after exiting validation context (i.e., outside the ValidationRule
                // call stack). That call is immediately initiated here; after it completes, validation resumes.
                var dispatcher = Dispatcher.CurrentDispatcher;
                this.Host.OnLabelValidationErrorAsync().ContinueWith(
                    t =>
                    {
                        // Faults are rethrown on the dispatcher captured on the validating
                        // thread rather than lost in the unobserved task; validation resumes
                        // either way.
                        if (t.IsFaulted)
                        {
                            // Rethrow exceptions encountered by asynchronous error handling through the dispatcher.
                            dispatcher.BeginInvoke(
                                new Action(() => throw t.Exception));
                        }

                        this.Host.SuspendValidation = false;
                    });
            }

            return validationResult?.Error;
        }

        /// <inheritdoc/>
        public void ReloadModelValue()
        {
            if (this.IsInEditMode == false)
            {
                this.ModelValueInNonEditMode = this.Host.GetLabelText();
            }

            // Re-evaluate the converter and validation if any value changed
            NotifyPropertyChanged(nameof(Text));
        }

        private void SuspendParentCollectionChanges()
        {
            this.SuspendedChanges = this.ParentItems?.SuspendChangeNotification();
        }

        private void ResumeParentCollectionChanges()
        {
            this.SuspendedChanges?.Dispose();
        }

        /// <inheritdoc/>
        public override string this[string propertyName]
        {
            get
            {
                switch (propertyName)
                {
                    case nameof(Text):
                        return Validate();
                    default:
                        return base[propertyName];
                }
            }
        }
    }
}
