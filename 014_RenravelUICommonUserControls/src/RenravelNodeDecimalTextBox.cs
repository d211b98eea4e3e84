using System.Text.RegularExpressions;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// A Text box control that only accepts decimal numbers.
    /// </summary>
    public class RenravelNodeDecimalTextBox : RenravelNodeTextBox
    {
        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Set before the base call so the pattern is in place when the base template logic
            // runs. Accepts "-", ".", "-.5", "3.", "12.75" and the empty string.
            AllowedCharactersRegex = new Regex(@"^-?(\.[0-9]+|[0-9]*\.{0,1}[0-9]*)$");
            base.OnApplyTemplate();
        }
    }
}
