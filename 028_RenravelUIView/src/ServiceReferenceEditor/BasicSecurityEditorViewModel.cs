using System.Security;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// Dialog for adding a basic security definition to a REST service reference, or for changing
    /// the password of an existing one.
    /// </summary>
    public class BasicSecurityEditorViewModel : DataEditorViewModel, IBasicSecurityEditorViewModel
    {
        private IBasicSecurityDefinition _securityDefinition;

        public BasicSecurityEditorViewModel(IBasicSecurityEditorView view) : base(view)
        {
        }

        // A null definition means add mode; once one is assigned the dialog edits it.
        public override string Title => SecurityDefinition == null ? "Add Basic Security" : "Edit Basic Security";

        public IRestServiceReferenceDefinition ModelDefinition { get; set; }

        public IBasicSecurityDefinition SecurityDefinition
        {
            get { return _securityDefinition; }
            set
            {
                OnPropertyChanging(() => Title);
                _securityDefinition = value;
                Password = value?.Password;
                OnPropertyChanged(() => Title);
                OnPropertyChanged(() => SecurityDefinition);
            }
        }

        public SecureString Password { get; set; }

        protected override bool CanExecuteOkCommand() => ModelDefinition != null;

        protected override void PerformCommitChanges()
        {
            if (SecurityDefinition == null)
            {
                ModelDefinition.BasicSecurityDefinitions.Add(new BasicSecurityDefinition(null, null, null, Password, GuidIdentifier.NewGuid));
                return;
            }

            SecurityDefinition.Password = Password;
        }
    }
}
