using System.Text.RegularExpressions;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// A Pascal Case Naming Text Box Control.
    /// </summary>
    public class RenravelPascalCaseTextBox : RenravelFilterableTextBox
    {
        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Set before the base call. The name must begin with an uppercase letter and then
            // contain only letters and digits, e.g. "MyNode2" matches and "myNode" or "My_Node" do
            // not.
            AllowedCharactersRegex = new Regex("^[A-Z]+[A-Za-z0-9]*$");
            base.OnApplyTemplate();
        }
    }
}
