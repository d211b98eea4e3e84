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
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                ApiKeySecurityEditorViewControl.OnViewModelChanged(DataContext as IViewModel);
            }
        }
    }
}
