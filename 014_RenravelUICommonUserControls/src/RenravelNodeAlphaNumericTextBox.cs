/*
 * Sets the inherited text box's allowed pattern to one or more ASCII letters followed by letters
 * or digits, so "ab12" matches but "1ab" does not.
 */
using System.Text.RegularExpressions;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelNodeAlphaNumericTextBox : RenravelNodeTextBox
    {
        public override void OnApplyTemplate()
        {
            //'+' != 'zero or one'
            AllowedCharactersRegex = new Regex("^[A-Za-z]+[A-Za-z0-9]*$");

            base.OnApplyTemplate();
        }
    }
}
