/*
 * Supplies the SOAP-specific data and navigation for the list of service processes attached to one
 * service reference. Processes come from the SOAP process definition service, narrowed to those
 * whose reference equals the edited model definition. Adding and editing open the process editor
 * in the primary workspace. Deleting goes through a modal refactoring step, and when that step
 * completes, UpdateBehaviors reloads the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using MiriRa.Refactoring;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls.Refactoring;
using Renravel.UI.View.Refactoring;
using Renravel.UI.View.ServiceProcess;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public class SoapServiceProcessListEditorViewModel : ServiceReferenceProcessListEditorViewModel<ISoapServiceReferenceDefinition, ISoapServiceProcessDefinition>, ISoapServiceProcessListEditorViewModel
	{
		public SoapServiceProcessListEditorViewModel(IServiceReferenceProcessListEditorView view) : base(view)
		{
		}

		protected override long DetermineLastProcessUpdateTimestamp()
		{
			return SoapServiceProcessDefinitionService.Current.LastUpdateTimestamp;
		}

		protected override IList<ISoapServiceProcessDefinition> RetrieveServiceProcesses()
		{
			// Keeps only definitions whose ServiceReference equals ModelDefinition, then sorts
			// them by Name. For example, processes Beta and Alpha of this reference plus Gamma of
			// another reference yield [Alpha, Beta].
			return SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(OperatingContext)
				.Where(o => Equals(o.ServiceReference, ModelDefinition)).OrderBy(processDefinition => processDefinition.Name)
				.ToList();
		}

		protected override void ExecuteAddBehaviorCommand()
		{
			INavigationService navigationService = NavigationService.Current;
			// Only the library and reference ids are passed. No process id is given, unlike the
			// three-argument parameters on the edit path.
			navigationService.NavigateTo<SoapServiceProcessEditorNavigationParameters, ISoapServiceProcessEditorViewModel>(RegionNames.PrimaryWorkSpace, new SoapServiceProcessEditorNavigationParameters(ModelDefinition.LibraryDefinition.Id, ModelDefinition.Id));
		}

		protected override void PerformDeleteServiceBehavior(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			INavigationService navigationService = NavigationService.Current;
			navigationService.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow, (viewModel) =>
			{
				// The task is built inside the callback, so the request targets only the
				// definition being deleted.
				RemoveServiceProcessRefactoringTask removeServiceProcessRefactoringTask = new RemoveServiceProcessRefactoringTask(serviceProcessDefinition);
				// Each call of RefreshTargetsAction returns a new collection holding a single
				// request bound to the current OperatingContext.
				viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>
				{
					new RefactoringRequest(removeServiceProcessRefactoringTask, OperatingContext)
				};
				// The identifier argument is ignored; after refactoring, the list is rebuilt
				// through UpdateBehaviors.
				viewModel.PostRefactoringAction = identifier =>
				{
					UpdateBehaviors();
				};
				viewModel.RefactoringSource = serviceProcessDefinition;
			});
		}

		protected override void ExecuteEditBehaviorCommand(IServiceProcessDefinition serviceProcessDefinition)
		{
			// This is a direct cast, so a definition that is not a SOAP process definition throws
			// InvalidCastException here.
			ISoapServiceProcessDefinition soapServiceProcessDefinition =
				(ISoapServiceProcessDefinition) serviceProcessDefinition;
			INavigationService navigationService = NavigationService.Current;
			// The editor's ids all come from the definition itself: its library's id, its service
			// reference's id and its own id.
			navigationService.NavigateTo<SoapServiceProcessEditorNavigationParameters, ISoapServiceProcessEditorViewModel>(RegionNames.PrimaryWorkSpace, new SoapServiceProcessEditorNavigationParameters(soapServiceProcessDefinition.LibraryDefinition.Id, soapServiceProcessDefinition.ServiceReference.Id, soapServiceProcessDefinition.Id));
		}
	}
}
