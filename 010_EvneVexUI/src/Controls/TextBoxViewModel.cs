#define TRACE

using System;
using System.Diagnostics;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Encapsulates a text value that optionally supports validation.
    /// </summary>
    [DebuggerDisplay("Text = {Text}, ProvisionalValue = {ProvisionalValue}")]
    public class TextBoxViewModel : ViewModelBase, ITextBoxViewModel
    {
        private int _caretIndex;
        private TextBoxUpdateSourceTrigger _updateSourceTrigger;

        /// <summary>
        /// Instantiates a new <c>TextBoxViewModel</c> object with no validation.
        /// </summary>
        /// <param name="modelGetter">
        /// The function to read from provided to access the model value.  If no model getter or setter is
        /// provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        /// <param name="modelSetter">
        /// The action to execute to write a value to the model provided to access it.  If no model getter or
        /// setter is provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        public TextBoxViewModel(
            Func<string> modelGetter = null,
            Action<string> modelSetter = null,
            Func<bool> isEnabledFunction = null)
            : this(validator: null,
                  updateSourceTrigger: TextBoxUpdateSourceTrigger.LostFocus,
                  modelGetter: modelGetter,
                  modelSetter: modelSetter,
                  isEnabledFunction: isEnabledFunction)
        {
        }


        /// <summary>
        /// Instantiates a new <c>TextBoxViewModel</c> object with no validation.
        /// </summary>
        /// <param name="updateSourceTrigger">
        /// Determines when <see cref="Text" /> property value is updated – when the text is changed, or when
        /// the control loses focus. The default <see cref="TextBoxUpdateSourceTrigger.LostFocus"/> mode results
        /// in a single change notification when the text loses its focus.
        /// </param>
        /// <param name="modelGetter">
        /// The function to read from provided to access the model value.  If no model getter or setter is
        /// provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        /// <param name="modelSetter">
        /// The action to execute to write a value to the model provided to access it.  If no model getter or
        /// setter is provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        public TextBoxViewModel(
            TextBoxUpdateSourceTrigger updateSourceTrigger,
            Func<string> modelGetter = null,
            Action<string> modelSetter = null,
            Func<bool> isEnabledFunction = null)
            : this(validator: null,
                  updateSourceTrigger: updateSourceTrigger,
                  modelGetter: modelGetter,
                  modelSetter: modelSetter,
                  isEnabledFunction: isEnabledFunction)
        {
        }


        /// <summary>
        /// Instantiates a new <c>TextBoxViewModel</c> object with the specified parameters.
        /// </summary>
        /// <param name="validator">The text validation function to apply before the value is assigned to the
        /// <see cref="ModelText" />.  If null or if the validation fails then the value will not be assigned
        /// to the <see cref="ModelText" />.  The function accepts the full text (not just from the target model)
        /// and returns an error string, where an empty or null error string means success.</param>
        /// <param name="modelGetter">
        /// The function to read from provided to access the model value.  If no model getter or setter is
        /// provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        /// <param name="modelSetter">
        /// The action to execute to write a value to the model provided to access it.  If no model getter or
        /// setter is provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        public TextBoxViewModel(
            Func<string, string> validator,
            Func<string> modelGetter = null,
            Action<string> modelSetter = null,
            Func<bool> isEnabledFunction = null)
            : this(validator,
                  TextBoxUpdateSourceTrigger.LostFocus,
                  modelGetter,
                  modelSetter,
                  isEnabledFunction)
        {
        }


        /// <summary>
        /// Instantiates a new <c>TextBoxViewModel</c> object with the specified parameters.
        /// </summary>
        /// <param name="validator">The text validation function to apply before the value is assigned to the
        /// <see cref="ModelText" />.  If null or if the validation fails then the value will not be assigned
        /// to the <see cref="ModelText" />.  The function accepts the full text (not just from the target model)
        /// and returns an error string, where an empty or null error string means success.</param>
        /// <param name="updateSourceTrigger">
        /// Determines when <see cref="Text" /> property value is updated – when the text is changed, or when
        /// the control loses focus. The default <see cref="TextBoxUpdateSourceTrigger.LostFocus"/> mode results
        /// in a single change notification when the text loses its focus.
        /// </param>
        /// <param name="modelGetter">
        /// The function to read from provided to access the model value.  If no model getter or setter is
        /// provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        /// <param name="modelSetter">
        /// The action to execute to write a value to the model provided to access it.  If no model getter or
        /// setter is provided then the model value is maintained by this class as its own <see cref="ModelText" />.
        /// </param>
        public TextBoxViewModel(
            Func<string, string> validator,
            TextBoxUpdateSourceTrigger updateSourceTrigger,
            Func<string> modelGetter = null,
            Action<string> modelSetter = null,
            Func<bool> isEnabledFunction = null)
        {
            Validator = validator;
            ModelGetter = modelGetter;
            ModelSetter = modelSetter;
            IsEnabledFunction = isEnabledFunction;

            // The getter and setter are replaced only when both are null; supplying just one
            // leaves the other as given, so a getter alone gives a read-only model and a setter
            // alone makes reads return null.
            if ((ModelGetter == null) && (ModelSetter == null))
            {
                // The internal store starts as null, so Text reads as null until a value is first
                // assigned.
                ModelGetter = () => ModelText;
                ModelSetter = text => ModelText = text;
            }

            _updateSourceTrigger = updateSourceTrigger;

            // Serializes the Text setter so the provisional value, the validation result and the
            // model write stay consistent with each other.
            Lock = new object();

            // Instantiate the event connector that is used to map between the model event
            // and the event on our view.
            TextChangedConnector = new Behaviors.TextChangedEventConnector(OnTextChanged);

            // Instantiate the function that is used to map between our function and a function in the
            // view.
            GetTextConnector = new Behaviors.ViewFuncConnector<string>();

            // Instantiation the function that is used to map between our function and a function on the
            // view.
            ValidateConnector = new Behaviors.ViewFuncConnector<bool>();
        }


        /// <summary>
        /// Gets or sets the model text value.  This property value is used if neither the <see cref="ModelGetter" />
        /// or <see cref="ModelSetter" /> are initialized.
        /// </summary>
        private string ModelText { get; set; }


        /// <summary>
        /// Gets the function that retrieves the model value for this instance.
        /// </summary>
        private Func<string> ModelGetter { get; set; }


        /// <summary>
        /// Gets the action that sets the model value for this instance.
        /// </summary>
        private Action<string> ModelSetter { get; }


        /// <summary>
        /// Gets a value indicating whether this instance is in an enabled state.
        /// </summary>
        /// <returns>true if this instance is in an enabled state; otherwise, false.
        /// </returns>
        public Func<bool> IsEnabledFunction { get; set; }


        /// <summary>
        /// Gets a locking object.
        /// </summary>
        private object Lock { get; }


        /// <summary>
        /// Gets or sets the value of this instance that has not been set to the model;
        /// this can occur if validation fails.
        /// </summary>
        private string ProvisionalValue { get; set; }


        /// <summary>
        /// Gets or sets the most recent validation result.
        /// </summary>
        private ITextValidationResult LastValidationResult { get; set; }


        #region ITextboxViewModel Implementation

        /// <summary>
        /// Gets the event hookup that should be connected to the managed component's text changed event to
        /// ensure that this instance is updated using the TextChanged event.
        /// </summary>
        public Behaviors.TextChangedEventConnector TextChangedConnector { get; }


        /// <summary>
        /// Gets the function that should be called to access the current text in the underlying ui
        /// instead of the model.
        /// </summary>
        public Behaviors.ViewFuncConnector<string> GetTextConnector { get; }


        /// <summary>
        /// Gets the function that should be called to initiate a manual validation of the current
        /// value.
        /// </summary>
        public Behaviors.ViewFuncConnector<bool> ValidateConnector { get; }


        /// <summary>
        /// Text validation function, typically provided to the constructor method of this instance.
        /// </summary>
        public Func<string, string> Validator { get; set; }


        /// <summary>
        /// Gets or sets the index of the text caret in the control backing this instance.
        /// </summary>
        public int CaretIndex
        {
            get { return _caretIndex; }
            set
            {
                SetProperty(ref _caretIndex, value, nameof(CaretIndex));
            }
        }


        /// <summary>
        /// Gets or sets a value stating whether the control should be enabled.
        /// </summary>
        public bool IsEnabled
        {
            // With no function the control counts as enabled.
            get { return IsEnabledFunction == null || IsEnabledFunction(); }
            set
            {
                // Captures the assigned value in a constant function, replacing any function given
                // to the constructor.
                IsEnabledFunction = () => value;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Gets whether the last validation attempt was successful.
        /// </summary>
        public bool IsValid => (LastValidationResult == null) || LastValidationResult.IsValid;


        /// <summary>
        /// Gets or sets the text of this instance.  If validation is in place then only valid values will
        /// be applied to the model otherwise the validation results in a failure, in which case a retrieval
        /// of this property will receive the original value not the failed validation input.
        /// </summary>
        public string Text
        {
            // A pending provisional value wins over the model, so a rejected entry stays visible
            // in the box rather than snapping back to the model value.
            get { return ProvisionalValue ?? GetModelValue(); }
            set
            {
                lock (Lock)
                {
                    // The untrimmed input is kept as provisional first, so it survives if
                    // validation fails or the value is unchanged.
                    ProvisionalValue = value;

                    // The model value is read before trimming so the comparison below is between
                    // the trimmed input and the stored value.
                    var lastValue = GetModelValue();
                    // Only the trimmed value is validated and written; for example "  abc " is
                    // validated and stored as "abc".
                    value = value?.Trim();

                    // The result is stored before IsValid is read, because IsValid is derived from
                    // LastValidationResult.
                    LastValidationResult = ValidateValue(value);
                    // An unchanged value is not written back to the model, and in that case
                    // ProvisionalValue is cleared so later reads fall back to the model.
                    if (object.Equals(value, lastValue))
                    {
                        ProvisionalValue = null;
                    }
                    else if (IsValid)
                    {
                        try
                        {
                            SetModelValue(LastValidationResult, value);
                        }
                        finally
                        {
                            // Cleared in finally so that a throwing model setter still drops the
                            // provisional value and later reads fall back to the model.
                            ProvisionalValue = null;
                        }
                    }

                    // Raised on every assignment, whether or not the model changed, so bindings
                    // re-read the provisional or model text.
                    NotifyPropertyChanged(nameof(Text));
                }
            }
        }


        /// <summary>
        /// Gets or sets when the source text / model is updated.
        /// </summary>
        public TextBoxUpdateSourceTrigger UpdateSourceTrigger
        {
            get { return _updateSourceTrigger; }
            set
            {
                SetProperty(ref _updateSourceTrigger, value, nameof(UpdateSourceTrigger));
            }
        }


        /// <summary>
        /// Validates the current text value by calling the validate connector. If the 
        /// validate connector is not connected then false is returned.
        /// </summary>
        /// <returns>
        /// True if the validation connector indicates valid; otherwise, false.
        /// </returns>
        public bool Validate()
        {
            // Depends entirely on whatever the view has attached to the connector.
            return ValidateConnector.Execute();
        }

        /// <summary>
        /// Validates the provided text value.
        /// </summary>
        /// <param name="text">The text to validate.</param>
        /// <returns>Validation result.</returns>
        protected virtual ITextValidationResult ValidateValue(string text)
        {
            string error = Validator?.Invoke(text);
            // A null or empty error means success, so a validator that returns an empty string
            // accepts the text.
            return !string.IsNullOrEmpty(error) ?
                TextValidationResult.Failure(error) :
                TextValidationResult.Success;
        }


        /// <summary>
        /// Gets the text from the model.
        /// </summary>
        /// <returns>The model text value.</returns>
        private string GetModelValue()
        {
            return ModelGetter?.Invoke();
        }


        /// <summary>
        /// Resets provisional value to the model value.
        /// </summary>
        public void ResetToModelValue()
        {
            // Only an existing pending value is replaced; when there is none, Text already reads
            // through to the model.
            if (ProvisionalValue != null)
            {
                // Sets the provisional value to the model value rather than null, so Text keeps
                // returning this snapshot until the next assignment.
                ProvisionalValue = GetModelValue();
            }
        }


        /// <summary>
        /// Applies the provided text to the model if there is no validation or the provided
        /// validation result is successful.
        /// </summary>
        /// <param name="validationResult">The result of validating the provided text.  May be
        /// null</param>
        /// <param name="text">The text to assign to the model.</param>
        protected virtual void SetModelValue(ITextValidationResult validationResult, string text)
        {
            // The validation result is ignored here; the Text setter only calls this once
            // validation has passed.
            ModelSetter?.Invoke(text);
        }


        /// <summary>
        /// Callback method from the text changed event hook to this object.
        /// </summary>
        protected virtual void OnTextChanged(Behaviors.TextChangedConnectorEventArgs args)
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(args.OldText, args.NewText));
        }


        #endregion ITextboxViewModel Implementation


        /// <summary>
        /// Gets the text from the underyling ui instead of directly from the model. If the connector
        /// isn't configured then an empty string is return.
        /// </summary>
        /// <returns>The text value.  May be invalid and/or out-of-date with respect to the model.</returns>
        public string GetCurrentText()
        {
            return GetTextConnector?.Execute() ?? string.Empty;
        }


        /// <summary>
        /// Event raised when the text changes.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;


        /// <summary>
        /// Method invoked when the escape key is pressed; this instance resets to the model text.
        /// </summary>
        protected override void OnEscapeKeyPressed()
        {
            // Cleared first so that IsValid is true during the assignment and stale error adorners
            // disappear even if the model value itself fails validation.
            LastValidationResult = null;
            // Reassigning the model value runs it through the normal Text path, which clears the
            // provisional value when the trimmed value equals the model.
            Text = GetModelValue();
            // Places the caret at the end of the restored text, or at 0 when it is null.
            CaretIndex = Text?.Length ?? 0;
        }


        #region IDataErrorInfo members

        /// <summary>
        /// Fetches the current validation error for the specified property.
        /// </summary>
        /// <remarks>
        /// The WPF framework will call this member when it is putting up adorners to indicate
        /// data binding errors.
        /// </remarks>
        /// <param name="propertyName">The specific property name to fetch the error for.</param>
        /// <returns>The validation error text for the specified propertyName; otherwise null.</returns>
        public override string this[string propertyName]
        {
            get
            {
                // Only Text carries errors; a null propertyName throws here.
                if (!propertyName.Equals(nameof(Text)))
                {
                    return null;
                }

                // A null result, meaning no validation has run or it was reset, reports no error.
                return LastValidationResult?.Error;
            }
        }

        #endregion IDataErrorInfo members
    }
}
