/*
 * Supplies the gRPC-specific actions for the list of service addresses on a gRPC service
 * reference, on top of the inherited list editor. Adding and editing open the gRPC address detail
 * editor in the modal window region and pass it the current ModelDefinition and SourceEditor.
 * Refreshing re-reads an address's content; when it changed, the address is checked out, added to
 * the definition, and the gRPC definition service regenerates service information from the new
 * content.
 */
using Renravel.Infrastructure;
using Renravel.Common;
using MiriRa.WebService;
using MiriRa.Common;
using Renravel.Infrastructure.Composition;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.Common;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class GrpcReferenceDetailListEditorViewModel : ServiceReferenceDetailListEditorViewModel<IGrpcServiceReferenceDefinition>, IGrpcReferenceDetailListEditorViewModel
    {
        #region Construction

        public GrpcReferenceDetailListEditorViewModel(IServiceReferenceDetailListEditorView view)
            : base(view)
        { }

        /// <summary>
        /// Unlike the edit command, no ServiceAddress is handed to the detail editor, so it opens
        /// without an existing address.
        /// </summary>
        protected override void ExecuteAddServiceAddressCommand()
        {
            // The using block ends the wait cursor even if navigation throws.
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IGrpcReferenceDetailEditorViewModel>(RegionNames.ViewBoundModalWindow,
                    viewModel =>
                    {
                        // The detail editor gets this list's definition and source editor, so it
                        // works on the same definition being edited here.
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.SourceEditor = SourceEditor;
                    });
            }
        }

        /// <summary>
        /// Refreshes the service address to determine if the referenced service has changed and re-loads the URI if it has
        /// </summary>
        protected override void ExecuteRefreshServiceAddressCommand(IServiceAddress serviceAddress)
        {
            // When TryRefreshContent returns false, the user only sees an information dialog and
            // the definition is left unchanged.
            try
            {
                // Refresh the cached service resource
                if (serviceAddress.TryRefreshContent(serviceAddress.Address))
                {
                    // Check out the service address for editing
                    this.CheckOut(serviceAddress);

                    // Add the service address to the definition
                    this.ModelDefinition.ServiceAddresses.Add(serviceAddress);

                    // Re-generate the grpc definitions
                    GrpcServiceReferenceDefinitionService.Current.RetrieveGrpcServiceInformation(
                            this.ModelDefinition,
                            serviceAddress.Id,
                            serviceAddress.Content,
                            true             
                        ); 
                }
                else
                {
                    // Inform the user no changes found
                    ConfirmationDialogService.Current.Show(ConfirmationType.Information, @"No api changes found.",
                    @"Please confirm service address URI is correct if changes were expected.");
                }
            }
            catch
            {
                // Ends the wait cursor before rethrowing; the bare throw keeps the original
                // exception and its stack trace.
                WaitCursor.EndWait();
                throw;
            }
        }

        protected override void ExecuteEditServiceAddressCommand(IServiceAddress serviceAddress)
        {
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IGrpcReferenceDetailEditorViewModel>(RegionNames.ViewBoundModalWindow,
                    viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.ServiceAddress = serviceAddress;
                        viewModel.SourceEditor = SourceEditor;
                    });

                // Reloads the list from ModelDefinition once navigation returns, still under the
                // wait cursor, so the list reflects changes made in the editor.
                this.Refresh(this.ModelDefinition, true);
            }
        }

        #endregion
    }
}
