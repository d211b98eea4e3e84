/*
 * Backs the modal editor for one REST service address. The OK command is enabled only when a name
 * and address are filled in, the source editor is unlocked and the name does not clash with
 * another address in the model definition. Committing runs the base commit and then fetches REST
 * service information on a background task. The fetched API key and basic security definitions are
 * merged into the model definition on the dispatcher. A wait cursor and the IsInitializing flag
 * stay set from the fetch until a completion callback clears them.
 */
using System;
using System.Runtime.CompilerServices;

using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;
using Renravel.Common.Utility.ExternalBehavior.RestService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class RestReferenceDetailEditorViewModel : ServiceReferenceDetailEditorViewModel<IRestServiceReferenceDefinition>, IRestReferenceDetailEditorViewModel
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestReferenceDetailEditorViewModel(IServiceReferenceDetailEditorView view)
            : base(view)
        {
        }

        #endregion Constructors

        #region Overridable methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CanExecuteOkCommand()
        {
            // Any one of these conditions disables OK, before the duplicate check is even run.
            if (Name.IsEmpty() || Address.IsEmpty() || SourceEditor.IsLocked)
            {
                return false;
            }

            // When ServiceAddress is set, its Id is passed to the duplicate check along with the
            // address list and name; otherwise only the list and name are passed. OK is enabled
            // when the service reports no duplicate.
            return ServiceAddress != null ? !RestServiceReferenceDefinitionService.Current.IsDuplicateServiceAddressName(ModelDefinition.ServiceAddresses, Name, ServiceAddress.Id) : !RestServiceReferenceDefinitionService.Current.IsDuplicateServiceAddressName(ModelDefinition.ServiceAddresses, Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformCommitChanges()
        {
            // The base commit runs first, so the load below reads ModelDefinition and
            // ServiceAddress as they stand after the commit.
            base.PerformCommitChanges();

            LoadRestServiceInformation();
        }
        #endregion Overridable methods

        #region Private methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadRestServiceInformation()
        {
            try
            {
                // The wait is not scoped with using, because it must outlast this method. The
                // success or failure callback ends it once the background work finishes.
                WaitCursor.StartWait();

                // The first delegate does the work off the calling thread. The other two run
                // afterwards, on success or on an exception.
                BackgroundTaskUtil.ExecuteAsync(PerformLoadRestServiceInformationAsync, PerformPostLoadRestServiceInformationOnSuccess, PerformPostLoadRestServiceInformationOnFailure);
            }
            catch (Exception)
            {
                // Stop the wait immediately because exception thrown, cursor will not be picked up by Ok(), which is an async method
                WaitCursor.EndWait();
                // The wait has already been ended above, so rethrowing leaves no cursor behind.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformLoadRestServiceInformationAsync()
        {
            // Passes false as the last argument, where the list editor's refresh passes true.
            var restServiceInformation = RestServiceReferenceDefinitionService.Current.RetrieveRestServiceInformation(ModelDefinition, ServiceAddress.Id, ServiceAddress.Content, false);

            // The model definition collections are changed only inside the dispatcher action.
            // IsInitializing is raised before the merge and is lowered only by the completion
            // callbacks.
            Dispatcher.ExecAction(() =>
            {
                IsInitializing = true;
                ApplyServiceInformation(restServiceInformation);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyServiceInformation(RestServiceInformation restServiceInformation)
        {
            // API keys are merged first, then basic security. Each step does nothing when the
            // information is null.
            ApplyApiKeys(restServiceInformation);
            ApplyBasicSecurity(restServiceInformation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyApiKeys(RestServiceInformation restServiceInformation)
        {
            // A null result adds no definitions at all.
            if (restServiceInformation != null)
            {
                foreach (var restApiKeySecurityDefinition in restServiceInformation.RestApiKeySecurityDefinitions)
                {
                    // Matching is by ContractName against the live list, so items added earlier in
                    // this loop count too. For example, with existing A and incoming A, B, B, only
                    // one B is added.
                    if (!ModelDefinition.ApiKeySecurityDefinitions.Exists(apiKeySecurityDefinition => apiKeySecurityDefinition.ContractName == restApiKeySecurityDefinition.ContractName))
                    {
                        // Each new definition gets a fresh GuidIdentifier, and its Location is
                        // converted with ToEnum to ApiKeyLocationType.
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
                    // The same ContractName rule applies to basic security: an incoming definition
                    // is skipped if any existing one, including one added earlier in this loop,
                    // shares its contract name.
                    if (!ModelDefinition.BasicSecurityDefinitions.Exists(basicSecurityDefinition => basicSecurityDefinition.ContractName == restBasicSecurityDefinition.ContractName))
                    {
                        ModelDefinition.BasicSecurityDefinitions.Add(new BasicSecurityDefinition(restBasicSecurityDefinition.ContractName, restBasicSecurityDefinition.Name, GuidIdentifier.NewGuid));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformPostLoadRestServiceInformationOnFailure(Exception exception)
        {
            // Unlike the success path, this runs directly rather than through
            // Dispatcher.ExecAction.
            WaitCursor.EndWait();
            IsInitializing = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformPostLoadRestServiceInformationOnSuccess()
        {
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
