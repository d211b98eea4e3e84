using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Process;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Interaction logic for CustomILNodeEditorView.xaml
    /// </summary>
    public partial class CustomIlNodeEditorView : ViewUserControlBase, ICustomIlNodeEditorView
    {
        public ICustomIlNodeEditorViewModel ViewModel
        {
            get { return (ICustomIlNodeEditorViewModel)DataContext; }
            set
            {
                // Skipping an identical view model avoids notifying twice for the same instance.
                if (Equals(ViewModel, value)) return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public CustomIlNodeEditorView()
        {
            InitializeComponent();
        }
    }
}
