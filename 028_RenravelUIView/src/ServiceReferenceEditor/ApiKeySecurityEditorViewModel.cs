using System.Security;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// Dialog for adding an API key security definition to a REST service reference, or for
    /// changing the key of an existing one.
    /// </summary>
    public class ApiKeySecurityEditorViewModel : DataEditorViewModel, IApiKeySecurityEditorViewModel
    {
        private IApiKeySecurityDefinition _securityDefinition;

        public ApiKeySecurityEditorViewModel(IApiKeySecurityEditorView view) : base(view)
        {
        }

        // A null definition means add mode; once one is assigned the dialog edits it.
        public override string Title => SecurityDefinition == null ? "Add API Key Security" : "Edit API Key Security";

        public IRestServiceReferenceDefinition ModelDefinition { get; set; }

        public IApiKeySecurityDefinition SecurityDefinition
        {
            get { return _securityDefinition; }
            set
            {
                OnPropertyChanging(() => Title);
                _securityDefinition = value;
                ApiKey = value?.ApiKey;
                OnPropertyChanged(() => Title);
                OnPropertyChanged(() => SecurityDefinition);
            }
        }

        public SecureString ApiKey { get; set; }

        protected override bool CanExecuteOkCommand() => ModelDefinition != null;

        protected override void PerformCommitChanges()
        {
            if (SecurityDefinition == null)
            {
                ModelDefinition.ApiKeySecurityDefinitions.Add(new ApiKeySecurityDefinition(GuidIdentifier.NewGuid) { ApiKey = ApiKey });
                return;
            }

            SecurityDefinition.ApiKey = ApiKey;
        }
    }
}
