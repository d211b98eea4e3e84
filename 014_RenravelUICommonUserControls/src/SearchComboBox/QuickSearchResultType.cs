/*
 * Categories a quick search can be limited to, including All.
 */
namespace Renravel.UI.Common.UserControls.SearchComboBox
{
	public enum QuickSearchResultType
	{
		Entity,
		ViewElement,
		All,
		Interface
	}
}
