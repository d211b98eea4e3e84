/*
 * View-model contract for a list of behavior data items, with a Prism command to add one and
 * item-taking commands to delete, edit, navigate to, or show a process call graph, plus a
 * template-process display flag.
 */
using System.Collections.ObjectModel;
using MiriRa.Entity;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
	public interface IBehaviorListEditorViewModelBase
	{
		DelegateCommand            AddCommand                 {get; set;}
		ObservableCollection<IEntityDataItem> Behaviors      {get; set;}
		DelegateCommand<IEntityDataItem> DeleteCommand       {get; set;}
		bool DisplayTemplateProcesses                        {get; set;}
		DelegateCommand<IEntityDataItem> EditCommand         {get; set;}
		DelegateCommand<IEntityDataItem> NavigateToBehaviorCommand {get; set;}
		DelegateCommand<IEntityDataItem> ProcessCallGraphCommand {get; set;}
	}
}
