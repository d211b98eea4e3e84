/*
 * WPF code-behind storing its view model in DataContext and passing each new model to
 * OnViewModelChanged.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class RunWebServiceNodeEditorView : ViewUserControlBase, IRunWebServiceNodeEditorView
    {
        public IRunWebServiceNodeEditorViewModel ViewModel
        {
            // Yields null when DataContext holds an object that does not implement the interface.
            get { return DataContext as IRunWebServiceNodeEditorViewModel; }
            set
            {
                // Reassigning the current model returns early, so OnViewModelChanged does not run
                // twice.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnViewModelChanged(ViewModel);
            }
        }

        public RunWebServiceNodeEditorView()
        {
            InitializeComponent();
        }
    }
}
