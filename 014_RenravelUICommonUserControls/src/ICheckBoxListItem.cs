/*
 * Lets a list item expose a settable checked state for a checkbox.
 */
namespace Renravel.UI.Common.UserControls
{
	public interface ICheckBoxListItem
	{
		bool IsChecked {get; set;}
	}
}
