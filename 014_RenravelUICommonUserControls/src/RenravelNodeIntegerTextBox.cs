using System.Text.RegularExpressions;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// A Text Box control that only accepts integers.
    /// </summary>
    public class RenravelNodeIntegerTextBox : RenravelNodeTextBox
    {
        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Set before the base call. At least one digit is required, so "" and "-" on their own
            // do not match; "-42" does.
            AllowedCharactersRegex = new Regex(@"^-?[0-9]+$");
            base.OnApplyTemplate();
        }
    }
}
