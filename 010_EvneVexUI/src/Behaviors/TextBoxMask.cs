/*
 * Restricts what a TextBox accepts to text that matches a regular expression set through an
 * attached property. Changing the expression compiles a Regex into a private attached property and
 * then attaches or detaches three handlers: typed text, the space key and pasting. Each handler
 * builds the text the box would hold after the edit, with the selection removed and the new text
 * inserted at the caret. It blocks the edit when that whole result fails to match.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvneVex.UI.Behaviors
{
    public static class TextBoxMask
    {
        /// <summary>
        /// Every change runs OnExpressionChanged; a null or empty value clears the mask and removes
        /// the handlers.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty =
            DependencyProperty.RegisterAttached(
                "Expression", typeof(string), typeof(TextBoxMask),
                new FrameworkPropertyMetadata(OnExpressionChanged));

        public static string GetMask(TextBox textBox) =>
            (string)textBox.GetValue(ExpressionProperty);

        public static void SetMask(TextBox textBox, string value) =>
            textBox.SetValue(ExpressionProperty, value);

        /// <summary>
        /// Because of this cast the property works only on a TextBox; any other element type throws
        /// InvalidCastException here.
        /// </summary>
        private static void OnExpressionChanged(DependencyObject target,
                                                DependencyPropertyChangedEventArgs e) =>
            UpdateExpression((TextBox)target, (string)e.NewValue);

        /// <summary>
        /// Private per-box cache of the compiled pattern, so the handlers do not rebuild the Regex
        /// on each keystroke.
        /// </summary>
        private static readonly DependencyProperty RegexProperty =
           DependencyProperty.RegisterAttached(
               "Regex", typeof(Regex), typeof(TextBoxMask));

        private static Regex GetRegex(TextBox textBox) =>
            (Regex)textBox.GetValue(RegexProperty);

        private static void SetRegex(TextBox textBox, Regex value) =>
            textBox.SetValue(RegexProperty, value);

        private static void UpdateExpression(TextBox textBox, string mask)
        {

            // IgnorePatternWhitespace drops unescaped whitespace from the pattern, so a literal
            // space in the mask must be escaped; Compiled spends set-up time to make matching
            // faster.
            SetRegex(textBox, string.IsNullOrEmpty(mask) ?
                    null : new Regex(mask, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));

            if (GetRegex(textBox) != null)
            {
                // handledEventsToo is true, so validation still runs when another handler has
                // already marked the event handled.
                textBox.AddHandler(UIElement.PreviewTextInputEvent,
                                   PreviewTextInput, true);

                textBox.AddHandler(UIElement.PreviewKeyDownEvent,
                                   PreviewKeyDown, true);

                DataObject.AddPastingHandler(textBox,
                                             new DataObjectPastingEventHandler(
                                                    PastingHandler));
            }
            else
            {
                // Removal works because the same static delegate instances that were added are
                // passed back.
                textBox.RemoveHandler(UIElement.PreviewTextInputEvent,
                                      PreviewTextInput);

                textBox.RemoveHandler(UIElement.PreviewKeyDownEvent,
                                      PreviewKeyDown);

                DataObject.RemovePastingHandler(textBox,
                                    new DataObjectPastingEventHandler(
                                       PastingHandler));
            }
        }

        /// <summary>
        /// Kept in a static field so that AddHandler and RemoveHandler receive one delegate
        /// instance.
        /// </summary>
        private static readonly TextCompositionEventHandler PreviewTextInput =
            new TextCompositionEventHandler(OnPreviewTextInput);

        private static void OnPreviewTextInput(object sender,
                                               TextCompositionEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (GetRegex(textBox) != null)
            {
                string proposedText = GetProposedText(textBox, e.Text);

                // The match is against the full proposed text, so the pattern must also accept
                // partial input. With ^\d{0,3}$ and text 12 at caret 2, typing 3 gives 123 and
                // passes, while typing a gives 12a and is blocked by setting Handled.
                if (!GetRegex(textBox).IsMatch(proposedText))
                {
                    e.Handled = true;
                }
            }
        }

        private static readonly KeyEventHandler PreviewKeyDown =
            new KeyEventHandler(OnPreviewKeyDown);

        private static void OnPreviewKeyDown(object sender,
                                             KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (GetRegex(textBox) != null)
            {
                // Only Space is checked at key-down, separately from the text-input path; every
                // other key passes through untouched.
                if (e.Key == Key.Space)
                {
                    string proposedText = GetProposedText(textBox, " ");

                    if (!GetRegex(textBox).IsMatch(proposedText))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private static void PastingHandler(object sender,
                                           DataObjectPastingEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            if (GetRegex(textBox) != null)
            {
                // While a mask is active, a paste that carries no string data is always cancelled.
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    string text = e.DataObject.GetData(typeof(string)) as string;

                    string proposedText = GetProposedText(textBox, text);

                    if (!GetRegex(textBox).IsMatch(proposedText))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Example: Text abcd with SelectionStart 1 and SelectionLength 2 becomes ad, and inserting
        /// X at CaretIndex 1 returns aXd. With no selection the length is 0 and Remove leaves the
        /// text as it is.
        /// </summary>
        private static string GetProposedText(TextBox textBox,
                                              string newText)
        {
            string text = textBox.Text;

            if (textBox.SelectionStart != -1)
            {
                text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            }

            return text.Insert(textBox.CaretIndex, newText);
        }


    }

}
