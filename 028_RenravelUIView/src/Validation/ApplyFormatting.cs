/*
 * A TextBlock behaviour that redraws the text whenever the data context changes to a validation
 * result. Single-quoted phrases in the message are drawn in a highlight colour. The message is
 * split on apostrophes, and the pieces alternate between plain and coloured. For example, "Field
 * 'Name' is empty" gives "Field ", a coloured "Name", then " is empty".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Interactivity;
using MiriRa.Validation;
using Task = System.Threading.Tasks.Task;
using ValidationResult = MiriRa.Validation.ValidationResult;

namespace Renravel.UI.View.Validation
{
    public class ApplyFormatting : Behavior<TextBlock>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler is the only hook, so the text updates only when the data context
            // changes, not when a message changes inside the same result.
            AssociatedObject.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            string message = (AssociatedObject.DataContext as ValidationResult)?.Message;
            // A context that is not a ValidationResult, or a result with a null message, leaves
            // the current text unchanged.
            if (message == null)
            {
                return;
            }
            
            if(message.Contains("'"))
            {
                // Clearing the text first removes old inlines, so the new pieces do not add to the
                // previous message.
                AssociatedObject.Text = null;
                // A leading quote makes Split return an empty first piece. That empty piece is
                // plain, and the toggle then makes the second piece coloured.
                bool isBold = false;
                string[] phrases = message.Split('\'');
                // With an odd number of quotes, everything after the last quote is coloured; for
                // example, "it's" gives "it" and then a coloured "s".
                foreach (string phrase in phrases)
                {
                    if (isBold)
                    {
                        // A new BrushConverter parses the colour string for each coloured piece.
                        AssociatedObject.Inlines.Add(new Run(phrase)
                        {
                            Foreground =
                                (SolidColorBrush)new BrushConverter().ConvertFrom("#0BD8E0")
                        });
                    }
                    else
                    {
                        AssociatedObject.Inlines.Add(phrase);
                    }
                    isBold = !isBold;
                }
            }
            else
            {
                // A message without quotes is shown as plain text.
                AssociatedObject.Text = message;
            }
        }
    }
}
