/*
 * Backs the list of REST service addresses in a service reference editor. Add and edit open the
 * single-address editor as a modal view that shares this list's model definition and source
 * editor, and edit then refreshes the list. Refresh re-reads an address's content. If it changed,
 * the address is checked out and added to the model definition, and REST service information is
 * fetched in the background. New API key and basic security definitions are then merged by
 * contract name on the dispatcher. If nothing changed, a dialog says so instead.
 */
using System;
using System.Runtime.CompilerServices;

using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.Common.Utility.ExternalBehavior.RestService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class RestReferenceDetailListEditorViewModel : ServiceReferenceDetailListEditorViewModel<IRestServiceReferenceDefinition>, IRestReferenceDetailListEditorViewModel
    {
        #region Fields

        /// <summary>
        /// Holds the address being refreshed, because the background method takes no parameters and
        /// reads its Id and Content from here. It is overwritten by every refresh that finds
        /// changes.
        /// </summary>
        private IServiceAddress _refreshServiceAddress;

        #endregion Fields

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestReferenceDetailListEditorViewModel(IServiceReferenceDetailListEditorView view)
            : base(view)
        {
        }

        #endregion Constructors

        #region Overridable methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ExecuteAddServiceAddressCommand()
        {
            // Disposing the value returned by StartWait ends the wait once navigation returns. The
            // refresh command cannot do this, because its work continues after it returns.
            using (WaitCursor.StartWait())
            {
                // No ServiceAddress is handed to the editor here, unlike the edit command.
                NavigationService.Current.NavigateTo<IRestReferenceDetailEditorViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
                {
                    viewModel.ModelDefinition = ModelDefinition;
                    viewModel.SourceEditor = SourceEditor;
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ExecuteRefreshServiceAddressCommand(IServiceAddress serviceAddress)
        {
            try
            {
                // The address is refreshed from its own Address. A false result leads only to the
                // dialog below, with no model changes.
                if (serviceAddress.TryRefreshContent(serviceAddress.Address))
                {
                    // The address is checked out before it is added to the model definition's
                    // ServiceAddresses.
                    CheckOut(serviceAddress);

                    ModelDefinition.ServiceAddresses.Add(serviceAddress);

                    // This must be set before the background task starts, since that task reads
                    // it.
                    _refreshServiceAddress = serviceAddress;

                    // The success or failure callback ends this wait.
                    WaitCursor.StartWait();
                    BackgroundTaskUtil.ExecuteAsync(PerformRefreshServiceAddressAsync, PerformPostRefreshServiceAddressOnSuccess, PerformPostRefreshServiceAddressOnFailure);
                }
                else
                {
                    // This is purely informational; nothing is checked out, added or fetched.
                    ConfirmationDialogService.Current.Show(ConfirmationType.NoCancel, "No api changes found.", "Please confirm service address URI is correct if changes were expected.");
                }
            }
            catch (Exception)
            {
                // Stop the wait immediately because exception thrown, cursor will not be picked up by Ok(), which is an async method
                WaitCursor.EndWait();
                // The cursor is already released before the exception propagates.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ExecuteEditServiceAddressCommand(IServiceAddress serviceAddress)
        {
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IRestReferenceDetailEditorViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
                {
                    viewModel.ModelDefinition = ModelDefinition;
                    viewModel.ServiceAddress = serviceAddress;
                    viewModel.SourceEditor = SourceEditor;
                });
                // Runs after NavigateTo returns and while the wait is still held, passing the
                // model definition and true.
                Refresh(ModelDefinition, true);
            }
        }
        #endregion Overridable methods

        #region Private methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformRefreshServiceAddressAsync()
        {
            // Passes true as the last argument, where the single-address editor's commit passes
            // false.
            var restServiceInformation = RestServiceReferenceDefinitionService.Current.RetrieveRestServiceInformation(ModelDefinition, _refreshServiceAddress.Id, _refreshServiceAddress.Content, true);

            // The merge happens on the dispatcher, with IsInitializing raised until a completion
            // callback clears it.
            Dispatcher.ExecAction(() =>
                                  {
                                      IsInitializing = true;
                                      ApplyServiceInformation(restServiceInformation);
                                  });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyServiceInformation(RestServiceInformation restServiceInformation)
        {
            // API keys are merged, then basic security, each skipping silently on null
            // information.
            ApplyApiKeys(restServiceInformation);
            ApplyBasicSecurity(restServiceInformation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyApiKeys(RestServiceInformation restServiceInformation)
        {
            if (restServiceInformation != null)
            {
                foreach (var restApiKeySecurityDefinition in restServiceInformation.RestApiKeySecurityDefinitions)
                {
                    // An API key is added only if no entry in the live list has its ContractName.
                    // A second incoming entry with the same name is therefore skipped after the
                    // first is added.
                    if (!ModelDefinition.ApiKeySecurityDefinitions.Exists(apiKeySecurityDefinition => apiKeySecurityDefinition.ContractName == restApiKeySecurityDefinition.ContractName))
                    {
                        ModelDefinition.ApiKeySecurityDefinitions.Add(new ApiKeySecurityDefinition(restApiKeySecurityDefinition.ContractName, restApiKeySecurityDefinition.Name, restApiKeySecurityDefinition.Location.ToEnum<ApiKeyLocationType>(), restApiKeySecurityDefinition.ParameterName, GuidIdentifier.NewGuid));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyBasicSecurity(RestServiceInformation restServiceInformation)
        {
            if (restServiceInformation != null)
            {
                foreach (var restBasicSecurityDefinition in restServiceInformation.RestBasicSecurityDefinitions)
                {
                    // Duplicates by ContractName are skipped; each added definition gets a new
                    // GuidIdentifier.
                    if (!ModelDefinition.BasicSecurityDefinitions.Exists(basicSecurityDefinition => basicSecurityDefinition.ContractName == restBasicSecurityDefinition.ContractName))
                    {
                        ModelDefinition.BasicSecurityDefinitions.Add(new BasicSecurityDefinition(restBasicSecurityDefinition.ContractName, restBasicSecurityDefinition.Name, GuidIdentifier.NewGuid));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformPostRefreshServiceAddressOnFailure(Exception exception)
        {
            // Clears the wait and flag immediately, without the dispatcher round-trip used on
            // success.
            WaitCursor.EndWait();
            IsInitializing = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformPostRefreshServiceAddressOnSuccess()
        {
            // Both the wait and the flag are reset inside the dispatcher action, not directly.
            Dispatcher.ExecAction(() =>
            {
                // This needs to be performed now using Dispatcher.ExecAction to ensure that all outstanding Dispatcher events are processed
                // This prevents 'pretty combo boxes' from reporting 'Value was 0 when set to 1 in pretty combobox - limits disallow the value'

                WaitCursor.EndWait();
                IsInitializing = false;
            });
        }
        #endregion Private methods
    }
}
