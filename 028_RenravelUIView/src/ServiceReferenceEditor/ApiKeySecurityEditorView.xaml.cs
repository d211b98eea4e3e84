/*
 * Code-behind of the API key dialog. It sets the view model as the DataContext, tells the embedded
 * control about the change, and copies the PasswordBox's SecurePassword into the view model's
 * ApiKey on every change.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public partial class ApiKeySecurityEditorView : ViewUserControlBase, IApiKeySecurityEditorView
    {
        public ApiKeySecurityEditorView()
        {
            InitializeComponent();
        }

        public IApiKeySecurityEditorViewModel ViewModel
        {
            get { return DataContext as IApiKeySecurityEditorViewModel; }
            set
            {
                // Assigning the same view model again returns early, so DataContext is not reset
                // and the control is not notified twice.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                ApiKeySecurityEditorViewControl.OnViewModelChanged(DataContext as IViewModel);
            }
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so the typed value is handed to the view model here.
        /// </summary>
        private void OnApiKeyPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Password changes made before any view model is assigned are dropped.
            if (ViewModel != null)
            {
                ViewModel.ApiKey = ApiKeyPasswordBox.SecurePassword;
            }
        }
    }
}
