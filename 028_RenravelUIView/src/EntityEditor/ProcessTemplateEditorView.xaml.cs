using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// Interaction logic for ProcessTemplateEditorView.xaml
    /// </summary>
    public partial class ProcessTemplateEditorView : ViewUserControlBase, IProcessTemplateEditorView
    {
        public IProcessTemplateEditorViewModel ViewModel
        {
            get { return (IProcessTemplateEditorViewModel)base.DataContext; }
            set
            {
                // Skipping an equal view model avoids resetting both data contexts.
                if (object.Equals(this.ViewModel, value))
                    return;

                base.DataContext = value;
                // The variables editor binds to the view model that holds the variables; a null
                // value throws here.
                this.InputOutputVariablesEditor.DataContext = value;
            }
        }

        public ProcessTemplateEditorView()
        {
            this.InitializeComponent();
        }
    }
}
