/*
 * Supplies the SOAP-specific actions of a service reference's address list editor. Adding and
 * editing an address open a detail editor in a modal region under a wait cursor. That editor is
 * handed the current model definition and source editor, plus the chosen address when editing.
 * Refreshing fetches an address's content again. If that succeeds, the address is recorded on the
 * definition and SOAP service information is retrieved; otherwise the user is told no changes were
 * found.
 */
using System;

using Renravel.Infrastructure;
using Renravel.Infrastructure.UserInterface;
using Renravel.Infrastructure.Navigation;
using MiriRa.WebService;
using Renravel.UI.View;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public class SoapReferenceDetailListEditorViewModel : ServiceReferenceDetailListEditorViewModel<ISoapServiceReferenceDefinition>, ISoapReferenceDetailListEditorViewModel
	{
		public SoapReferenceDetailListEditorViewModel(IServiceReferenceDetailListEditorView view) : base(view)
		{
		}

		protected override void ExecuteAddServiceAddressCommand()
		{
			using (WaitCursor.StartWait())
			{
				INavigationService navigationService = NavigationService.Current;
				// The callback configures the detail editor's view model before it is shown. No
				// address is set, unlike the edit path.
				navigationService.NavigateTo<ISoapReferenceDetailEditorViewModel>(RegionNames.ViewBoundModalWindow, (soapReferenceDetailEditorViewModel) =>
				{
					soapReferenceDetailEditorViewModel.ModelDefinition = ModelDefinition;
					soapReferenceDetailEditorViewModel.SourceEditor = SourceEditor;
				});
			}
		}

		protected override void ExecuteRefreshServiceAddressCommand(IServiceAddress serviceAddress)
		{
			try
			{
				// TryRefreshContent is given the address's own Address value. When it returns
				// false, the user gets an OK-only dialog instead.
				if (serviceAddress.TryRefreshContent(serviceAddress.Address))
				{
					// The address is checked out before it is added to ServiceAddresses and before
					// SOAP information is retrieved from its Content.
					CheckOut(serviceAddress);
					ModelDefinition.ServiceAddresses.Add(serviceAddress);
					SoapServiceReferenceDefinitionService.Current.RetrieveSoapServiceInformation(ModelDefinition,
						serviceAddress.Id, serviceAddress.Content, true);
				}
				else
				{
					ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "No api changes found.",
						"Please confirm service address URI is correct if changes were expected.");
				}
			}
			catch (Exception)
			{
				// Any exception ends the wait cursor, and the bare throw then rethrows it with its
				// original stack trace.
				WaitCursor.EndWait();
				throw;
			}
		}

		protected override void ExecuteEditServiceAddressCommand(IServiceAddress serviceAddress)
		{
			using (WaitCursor.StartWait())
			{
				INavigationService navigationService = NavigationService.Current;
				navigationService.NavigateTo<ISoapReferenceDetailEditorViewModel>(RegionNames.ViewBoundModalWindow, (viewModel) =>
				{
					viewModel.ModelDefinition = ModelDefinition;
					viewModel.ServiceAddress = serviceAddress;
					viewModel.SourceEditor = SourceEditor;
				});
				// Refresh is called with the same model definition once NavigateTo returns, still
				// inside the wait-cursor scope.
				Refresh(ModelDefinition, true);
			}
		}
	}
}
