using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public partial class BasicSecurityEditorView : ViewUserControlBase, IBasicSecurityEditorView
    {
        public BasicSecurityEditorView()
        {
            InitializeComponent();
        }

        public IBasicSecurityEditorViewModel ViewModel
        {
            get { return DataContext as IBasicSecurityEditorViewModel; }
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                BasicSecurityEditorViewControl.OnViewModelChanged(DataContext as IViewModel);
            }
        }
    }
}
