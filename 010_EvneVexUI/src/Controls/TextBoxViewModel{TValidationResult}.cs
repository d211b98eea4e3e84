#define TRACE

using System;
using System.Linq.Expressions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Encapsulates a text value that optionally supports validation.
    /// </summary>
    /// <typeparam name="TValidationResult">Text validation result type</typeparam>
    public class TextBoxViewModel<TValidationResult> : TextBoxViewModel
            where TValidationResult : ITextValidationResult
    {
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
            Action<TValidationResult> modelSetter = null,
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
            Action<TValidationResult> modelSetter = null,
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
            Func<string, TValidationResult> validator,
            Func<string> modelGetter = null,
            Action<TValidationResult> modelSetter = null,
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
            Func<string, TValidationResult> validator,
            TextBoxUpdateSourceTrigger updateSourceTrigger,
            Func<string> modelGetter = null,
            Action<TValidationResult> modelSetter = null,
            Func<bool> isEnabledFunction = null)
            : base(validator: null,
                  updateSourceTrigger: updateSourceTrigger,
                  modelGetter: modelGetter,
                  modelSetter: null,
                  isEnabledFunction: isEnabledFunction)
        {
            // This assigns the hiding typed Validator, while the base Validator stays null, so the
            // base string-based validation never runs.
            Validator = validator;
            // The base receives a null setter alongside the getter, so it falls back to its
            // internal store only if the getter is also null.
            this.ModelSetter = modelSetter;
        }


        /// <summary>
        /// Text validation function, typeically provided to the constructor method of this instance.
        /// </summary>
        public new Func<string, TValidationResult> Validator { get; }


        /// <summary>
        /// Gets the action that sets the model value for this instance.
        /// </summary>
        private Action<TValidationResult> ModelSetter { get; }


        #region TextBoxViewModel members

        /// <summary>
        /// Validates the provided text value.
        /// </summary>
        /// <param name="text">The text to validate.</param>
        /// <returns>Validation result.</returns>
        protected override ITextValidationResult ValidateValue(string text)
        {
            // Returning null makes the base IsValid treat the value as valid and allows it to be
            // written.
            if (Validator == null)
            {
                return null;
            }

            // The typed result is kept as is so that SetModelValue can cast it back and hand it to
            // the typed setter.
            return Validator(text);
        }


        /// <summary>
        /// Applies the provided text to the model if there is no validation or the provided
        /// validation result is successful.
        /// </summary>
        /// <param name="validationResult">The result of validating the provided text.</param>
        /// <param name="text">The text to assign to the model.</param>
        protected override void SetModelValue(ITextValidationResult validationResult, string text)
        {
            // The model receives the validation result rather than the text, so the validator is
            // responsible for carrying the converted value. With no validator the result is null,
            // which fails the cast when the result type is a value type.
            ModelSetter?.Invoke((TValidationResult) validationResult);
        }


        #endregion TextBoxViewModel members
    }
}
