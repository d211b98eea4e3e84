/*
 * Attached properties that let view-models read and observe the text of a TextBox or ComboBox. One
 * connector property plugs a text-reading function into a ViewFuncConnector. A monitoring flag
 * keeps the read-only TextLength and HasText properties in step with TextChanged. A
 * TextChangedEventConnector property reports each change with its old and new text: preview
 * handlers for typed text, key-down and paste save the current text into a private PreviousText
 * property before the edit lands, and the TextChanged handler then pairs that saved text with the
 * new text. Elements other than TextBox and ComboBox throw InvalidOperationException when their
 * text is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvneVex.UI.Behaviors
{
    public static class TextBoxMonitor
    {
        /// <summary>
        /// Setting this gives the connector a function that reads this element's text on demand.
        /// </summary>
        public static readonly DependencyProperty GetTextConnectorProperty =
            DependencyProperty.RegisterAttached("GetTextConnector", typeof(ViewFuncConnector<string>),
                typeof(TextBoxMonitor), new FrameworkPropertyMetadata(OnGetTextConnectorChanged));

        public static ViewFuncConnector<string> GetGetTextConnector(DependencyObject target) =>
            (ViewFuncConnector<string>)target.GetValue(GetTextConnectorProperty);

        public static void SetGetTextConnector(DependencyObject target, ViewFuncConnector<string> value) =>
            target.SetValue(GetTextConnectorProperty, value);

        static void OnGetTextConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws for a DependencyObject that is not a FrameworkElement; the lambda
            // below captures the element.
            var element = (FrameworkElement)target;

            if (e.OldValue is ViewFuncConnector<string> oldConnector)
            {
                // The replaced connector is detached by clearing its handler, so it no longer
                // reads from this element.
                oldConnector.ExecuteHandler = null;
            }

            if (e.NewValue is ViewFuncConnector<string> newConnector)
            {
                newConnector.ExecuteHandler = () =>
                {
                    // The type test runs on each call, not when the connector is attached, so a
                    // wrong element type fails only when the view-model asks for text.
                    if (element is TextBox asTextBox)
                    {
                        return asTextBox.Text;
                    }
                    else if (element is ComboBox asCombo)
                    {
                        return asCombo.Text;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unexpected type for GetTextFromTarget: " + element.GetType().Name);
                    }
                };
            }
        }


        /*************************************************************************/

        private static readonly DependencyPropertyKey HasTextPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("HasText", typeof(bool),
                typeof(TextBoxMonitor), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Public read-only view of HasText; only code that holds HasTextPropertyKey can write it.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty =
            HasTextPropertyKey.DependencyProperty;

        public static bool GetHasText(DependencyObject taret) =>
            (bool)taret.GetValue(HasTextProperty);

        internal static void SetHasText(DependencyObject target, bool value) =>
            target.SetValue(HasTextPropertyKey, value);

        /*************************************************************************/

        public static readonly DependencyProperty IsMonitoringTextChangesProperty =
            DependencyProperty.RegisterAttached("IsMonitoringTextChanges", typeof(bool),
                typeof(TextBoxMonitor), new FrameworkPropertyMetadata(OnIsMonitoringTextChangesPropertyChanged));

        public static bool GetIsMonitoringTextChanges(DependencyObject target) =>
            (bool)target.GetValue(IsMonitoringTextChangesProperty);

        public static void SetIsMonitoringTextChanges(DependencyObject target, bool value) =>
            target.SetValue(IsMonitoringTextChangesProperty, value);

        private static void OnIsMonitoringTextChangesPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)target;

            // The default is false, so monitoring stays off until this is set to true. True adds
            // the TextChanged handler with handledEventsToo, and false removes it.
            if ((bool)e.NewValue)
            {
                // TextChanged is a bubbling routed event, so the same handler serves a ComboBox;
                // sender is the element the handler is attached to, not the inner text box.
                element.AddHandler(TextBoxBase.TextChangedEvent,
                                   TextChangedHandler, true);
            }
            else
            {
                element.RemoveHandler(TextBoxBase.TextChangedEvent,
                                      TextChangedHandler);
            }
        }

        private static readonly TextChangedEventHandler TextChangedHandler =
            new TextChangedEventHandler(OnTextChanged);

        private static void OnTextChanged(object sender,
                                          TextChangedEventArgs e)
        {
            // Both values are recomputed only when TextChanged fires, so they keep their defaults
            // of 0 and false until the first change. Text ab gives TextLength 2 and HasText true,
            // and clearing it gives 0 and false.
            if (sender is TextBox asTextBox)
            {
                // The private keys are used because both properties are registered read-only.
                asTextBox.SetValue(TextLengthPropertyKey, asTextBox.Text.Length);
                asTextBox.SetValue(HasTextPropertyKey, asTextBox.Text.Length >= 1);
            }
            else if (sender is ComboBox asComboBox)
            {
                asComboBox.SetValue(TextLengthPropertyKey, asComboBox.Text.Length);
                asComboBox.SetValue(HasTextPropertyKey, asComboBox.Text.Length >= 1);
            }
            else
            {
                throw new InvalidOperationException("Unexpected type for OnTextChanged event: " + sender.GetType().Name);
            }
        }

        /*************************************************************************/
        private static TextChangedEventConnector GetTextChangedConnector(DependencyObject target) =>
            (TextChangedEventConnector)target.GetValue(TextChangedConnectorProperty);

        /// <summary>
        /// This is the dependency property you should set to have a view-model listen
        /// to TextChanged events on a control.
        /// </summary>
        public static readonly DependencyProperty TextChangedConnectorProperty =
            DependencyProperty.RegisterAttached("TextChangedConnector", typeof(TextChangedEventConnector),
                typeof(TextBoxMonitor), new FrameworkPropertyMetadata(OnTextChangedConnectorChanged));

        /// <summary>
        /// There is no public getter; the private GetTextChangedConnector reads the value back when
        /// a change is reported.
        /// </summary>
        public static void SetTextChangedConnector(DependencyObject target, TextChangedEventConnector value) =>
            target.SetValue(TextChangedConnectorProperty, value);

        private static void OnTextChangedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)target;

            // A non-null value wires four handlers: TextChanged to report the change, and the
            // three preview events that record the old text.
            if (e.NewValue != null)
            {
                element.AddHandler(TextBoxBase.TextChangedEvent, TextChangedHandler_Connector, true);
                element.AddHandler(UIElement.PreviewTextInputEvent, PreviewTextInput, true);
                element.AddHandler(UIElement.PreviewKeyDownEvent, PreviewKeyDown, true);
                DataObject.AddPastingHandler(element, PastingHandler);
            }

            // When the old value was non-null, the handlers added for it are removed; setting the
            // connector to null therefore unhooks everything.
            if (e.OldValue != null)
            {
                element.RemoveHandler(TextBoxBase.TextChangedEvent, TextChangedHandler_Connector);
                element.RemoveHandler(UIElement.PreviewTextInputEvent, PreviewTextInput);
                element.RemoveHandler(UIElement.PreviewKeyDownEvent, PreviewKeyDown);
                DataObject.RemovePastingHandler(element, PastingHandler);
            }
        }

        private static readonly TextChangedEventHandler TextChangedHandler_Connector =
            new TextChangedEventHandler(OnTextChanged_Connector);

        private static void OnTextChanged_Connector(object sender,
                                                    TextChangedEventArgs e)
        {
            // Example: the text is ab and the user types c. PreviewTextInput first stores ab as
            // PreviousText, and then this handler sends OldText ab and NewText abc.
            var target = (DependencyObject)sender;

            string newText = GetTextFromTarget(sender);

            var args = new TextChangedConnectorEventArgs(GetPreviousText(target), newText);

            // The connector is read at event time, so a null connector just skips the report.
            GetTextChangedConnector(target)?.ExecuteHandler(args);
        }

        /// <summary>
        /// Only the preview handlers write PreviousText. A change with no key, text input or paste
        /// before it, such as code assigning Text, reports the last saved text as OldText, or null
        /// if nothing was saved yet.
        /// </summary>
        private static readonly DependencyProperty PreviousTextProperty =
            DependencyProperty.RegisterAttached("PreviousText", typeof(string),
                typeof(TextBoxMonitor));

        private static string GetPreviousText(DependencyObject target) =>
            (string)target.GetValue(PreviousTextProperty);

        public static void SetPreviousText(DependencyObject target, string value) =>
            target.SetValue(PreviousTextProperty, value);


        private static readonly TextCompositionEventHandler PreviewTextInput =
            new TextCompositionEventHandler(OnPreviewTextInput);

        private static void OnPreviewTextInput(object sender,
                                               TextCompositionEventArgs e) => OnPreviewTextChanged(sender);

        private static readonly KeyEventHandler PreviewKeyDown =
            new KeyEventHandler(OnPreviewKeyDown);

        /// <summary>
        /// Any key-down, including navigation keys, refreshes the saved text, so it is current
        /// before the next edit.
        /// </summary>
        private static void OnPreviewKeyDown(object sender,
                                             KeyEventArgs e) => OnPreviewTextChanged(sender);

        private static void PastingHandler(object sender,
                                           DataObjectPastingEventArgs e) => OnPreviewTextChanged(sender);

        /// <summary>
        /// Runs before the edit is applied, so the text read here is the pre-edit value.
        /// </summary>
        private static void OnPreviewTextChanged(object sender)
        {
            var target = (DependencyObject)sender;

            string oldText = GetTextFromTarget(target);

            SetPreviousText(target, oldText);
        }

        /// <summary>
        /// Used by the connector path and follows the same type rules as OnTextChanged.
        /// </summary>
        private static string GetTextFromTarget(object sender)
        {
            if (sender is TextBox asTextBox)
            {
                return asTextBox.Text;
            }
            else if (sender is ComboBox asCombo)
            {
                return asCombo.Text;
            }
            else
            {
                throw new InvalidOperationException("Unexpected type for GetTextFromTarget: " + sender.GetType().Name);
            }
        }

        /*************************************************************************/
        private static readonly DependencyPropertyKey TextLengthPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("TextLength", typeof(int),
                typeof(TextBoxMonitor), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Public read-only view of TextLength, written through the private key in OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextLengthProperty =
            TextLengthPropertyKey.DependencyProperty;

        public static int GetTextLength(DependencyObject taret) =>
            (int)taret.GetValue(TextLengthProperty);

        internal static void SetTextLength(DependencyObject target, int value) =>
            target.SetValue(TextLengthPropertyKey, value);
    }
}
