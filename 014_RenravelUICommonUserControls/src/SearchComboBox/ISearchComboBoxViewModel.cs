/*
 * Observable view model for a search combo box: searches text within a result type, then exposes
 * the results, whether any exist, and the selected result.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Renravel.UI.Common.UserControls.SearchComboBox
{
	public interface ISearchComboBoxViewModel : INotifyPropertyChanged
	{
		bool HasResults {get;}
		IEnumerable<QuickSearchResult> SearchResults {get; set;}
		QuickSearchResult SelectedItem {get; set;}

		void PerformSearch(string text, QuickSearchResultType quickSearchResultType);
	}
}
