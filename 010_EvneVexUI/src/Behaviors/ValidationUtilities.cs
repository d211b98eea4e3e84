/*
 * Attached properties that let XAML attach validation behaviour to controls. ClearErrorOnTextInput
 * subscribes to text changes and removes the binding's validation error as soon as the text
 * changes. IsValidConnector and ValidateConnector fill a view model's ViewFuncConnector<bool> with
 * a function that either reads or forces the validation state of the view. Each connector callback
 * first detaches the previous connector by nulling its handler, so Execute on a replaced connector
 * returns false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using EvneVex.UI.Extensions;

// Based partially on http://stackoverflow.com/questions/2014611/clear-wpf-validation-for-a-textbox.

namespace EvneVex.UI.Behaviors
{
    public static class ValidationUtilities
    {
        // ClearErrorOnTextInput

        public static readonly DependencyProperty ClearErrorOnTextInputProperty = DependencyProperty.RegisterAttached(
            "ClearErrorOnTextInput",
            typeof(bool),
            typeof(ValidationUtilities),
            new FrameworkPropertyMetadata(OnSetClearErrorOnTextInputPropertyChanged));

        /// <summary>
        /// One cached delegate serves both AddHandler and RemoveHandler, so the pair always refers
        /// to the same handler.
        /// </summary>
        private static readonly TextChangedEventHandler TextChangedHandler = OnTextChanged;

        public static bool GetClearErrorOnTextInput(DependencyObject target)
        {
            return (bool)target.GetValue(ClearErrorOnTextInputProperty);
        }

        public static void SetClearErrorOnTextInput(DependencyObject target, bool value)
        {
            target.SetValue(ClearErrorOnTextInputProperty, value);
        }

        private static void OnSetClearErrorOnTextInputPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // WPF runs this callback only when the value actually changes, so setting true twice
            // does not subscribe twice. The cast throws InvalidCastException when the property is
            // set on something that is not a UIElement.
            var inputElement = (UIElement)target;
            // The handler is added with handledEventsToo set to true, so it still fires after a
            // control marks TextChanged as handled.
            if ((bool)e.NewValue)
            {
                // Add handler to clear invalid whenever the binding target changes
                inputElement.AddHandler(TextBoxBase.TextChangedEvent, TextChangedHandler, true);
            }
            else
            {
                inputElement.RemoveHandler(TextBoxBase.TextChangedEvent, TextChangedHandler);
            }
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Sender is the element the handler was attached to, not the text box that raised the
            // event. This is how an editable ComboBox is reached through the bubbling TextChanged
            // of its inner text box. Any other element type makes every text change throw.
            var element = (FrameworkElement)sender;
            DependencyProperty property;
            if (element is TextBox)
            {
                property = TextBox.TextProperty;
            }
            else if (element is ComboBox)
            {
                property = ComboBox.TextProperty;
            }
            else
            {
                throw new InvalidOperationException("The ClearErrorOnTextInputProperty only supports TextBox and ComboBox.");
            }

            BindingExpression expression = element.GetBindingExpression(property);
            // Only a binding that currently has an error is cleared; if Text has no binding,
            // nothing happens. ClearInvalid removes the errors until the binding validates again,
            // for example on its next source update.
            if (expression != null && expression.HasError)
            {
                Validation.ClearInvalid(expression);
            }
        }

        // IsValidConnector

        public static readonly DependencyProperty IsValidConnectorProperty = DependencyProperty.RegisterAttached(
            "IsValidConnector",
            typeof(ViewFuncConnector<bool>),
            typeof(ValidationUtilities),
            new FrameworkPropertyMetadata(OnIsValidConnectorChanged));

        public static ViewFuncConnector<bool> GetIsValidConnector(DependencyObject target)
        {
            return (ViewFuncConnector<bool>)target.GetValue(IsValidConnectorProperty);
        }

        public static void SetIsValidConnector(DependencyObject target, ViewFuncConnector<bool> value)
        {
            target.SetValue(IsValidConnectorProperty, value);
        }

        private static void OnIsValidConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var oldConnector = e.OldValue as ViewFuncConnector<bool>;
            if (oldConnector != null)
            {
                // After detaching, the old connector's Execute returns default(bool), which is
                // false, instead of reading this target.
                oldConnector.ExecuteHandler = null;
            }

            var newConnector = e.NewValue as ViewFuncConnector<bool>;
            if (newConnector != null)
            {
                // The function is true only when no object in the DescendentsAndSelf sequence
                // reports Validation.HasError. The sequence is walked on every Execute, so the
                // result reflects the current errors and not those present at attach time.
                newConnector.ExecuteHandler = () => target.DescendentsAndSelf().All(o => !Validation.GetHasError(o));
            }
        }

        // ValidateConnector

        public static readonly DependencyProperty ValidateConnectorProperty = DependencyProperty.RegisterAttached(
            "ValidateConnector",
            typeof(ViewFuncConnector<bool>),
            typeof(ValidationUtilities),
            new FrameworkPropertyMetadata(OnValidateConnectorChanged));

        public static ViewFuncConnector<bool> GetValidateConnector(DependencyObject target)
        {
            return (ViewFuncConnector<bool>)target.GetValue(ValidateConnectorProperty);
        }

        public static void SetValidateConnector(DependencyObject target, ViewFuncConnector<bool> value)
        {
            target.SetValue(ValidateConnectorProperty, value);
        }

        private static void OnValidateConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The cast fails for targets that are not FrameworkElements. The TextBox or ComboBox
            // check below runs only when a new connector is attached, after any old connector has
            // already been detached.
            var element = (FrameworkElement)target;

            var oldConnector = e.OldValue as ViewFuncConnector<bool>;
            if (oldConnector != null)
            {
                oldConnector.ExecuteHandler = null;
            }

            var newConnector = e.NewValue as ViewFuncConnector<bool>;
            if (newConnector != null)
            {
                DependencyProperty textProperty;
                if (element is TextBox)
                {
                    textProperty = TextBox.TextProperty;
                }
                else if (element is ComboBox)
                {
                    textProperty = ComboBox.TextProperty;
                }
                else
                {
                    throw new InvalidOperationException("The ValidateConnectorProperty only supports TextBox and ComboBox.");
                }

                newConnector.ExecuteHandler = delegate
                {
                    BindingExpression expression = element.GetBindingExpression(textProperty);
                    // UpdateSource pushes the current text to the source now and runs the
                    // binding's validation in the process. This surfaces errors even for a field
                    // whose normal update trigger has not fired yet.
                    expression?.UpdateSource();

                    // A control with no Text binding counts as valid, because a null expression
                    // gives true. Otherwise the result is the error state left by that update.
                    return expression == null || !expression.HasError;
                };
            }
        }
    }
}
