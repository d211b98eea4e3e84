/*
 * View-model contract for editing parameters, kept as separate input and output data item
 * collections, with commands that delete or edit a parameter or navigate to a model.
 */
using System.Collections.ObjectModel;
using MiriRa.Entity;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
	public interface IParameterListEditorViewModelBase
	{
		DelegateCommand<IEntityDataItem>     DeleteParameterCommand { get; set; }
		DelegateCommand<IEntityDataItem>     EditParameterCommand   { get; set; }
		ObservableCollection<IEntityDataItem> InputParameters       { get; set; }
		ObservableCollection<IEntityDataItem> OutputParameters      { get; set; }
		DelegateCommand<IEntityDataItem>     NavigateToModelCommand { get; set; }
	}
}
