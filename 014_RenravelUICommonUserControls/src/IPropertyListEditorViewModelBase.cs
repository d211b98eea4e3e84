/*
 * View-model contract for a property list of data items, with delete, edit and navigate-to-model
 * commands, a read-only enumeration entries key, and a flag for an extended enumeration owner.
 */
using System.Collections.ObjectModel;
using MiriRa.Entity;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
	public interface IPropertyListEditorViewModelBase
	{
		DelegateCommand<IEntityDataItem>         DeletePropertyCommand   { get; set; }
		DelegateCommand<IEntityDataItem>         EditPropertyCommand     { get; set; }
		string                                    EnumerationEntriesKey  { get; }
		bool                                      IsOwnerAnExtendedEnumeration { get; }
		DelegateCommand<IEntityDataItem>         NavigateToModelCommand { get; set; }
		ObservableCollection<IEntityDataItem> Properties { get; set; }
	}
}
