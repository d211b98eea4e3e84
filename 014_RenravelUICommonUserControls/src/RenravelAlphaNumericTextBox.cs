using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>Represents a WPF <see cref="TextBox" /> control whose text contents are filtered such that only alphabetic and numeric characters are allowed, and the first character is alphabetic.</summary>
	public class RenravelAlphaNumericTextBox : RenravelFilterableTextBox
	{
		#region Methods

		/// <summary>Overridden. Configures regular expression to filter alphanumeric strings.</summary>
		public override void OnApplyTemplate()
		{
			// The regex must be set before the base call, because the base attaches handlers only
			// when a filter exists. The pattern requires at least one leading letter and then
			// letters or digits, so "a1" passes while "1a" and an empty string fail.
			AllowedCharactersRegex = new Regex(@"^[A-Za-z]+[A-Za-z0-9]*$");
			base.OnApplyTemplate();
		}
		#endregion
	}
}
