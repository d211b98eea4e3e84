/*
 * Code-behind for the environments list view: its ViewModel property is stored in DataContext, and
 * clicking a text block opens the text of its tooltip in the browser.
 */
using System;
using System.Windows.Input;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.DeploymentEnvironments
{
    public partial class EnvironmentListEditorView : ViewUserControlBase, IEnvironmentListEditorView
    {
        public IEnvironmentListEditorViewModel ViewModel
        {
            get => (IEnvironmentListEditorViewModel) DataContext;
            set
            {
                // Assigning the same view model again is a no-op, so OnViewModelChanged runs only
                // for a real change and receives the new value.
                if (!Equals(ViewModel, value))
                {
                    DataContext = value;
                    OnViewModelChanged(ViewModel);
                }
            }
        }

        public EnvironmentListEditorView()
            => InitializeComponent();

        private void RenravelTextBlock_MouseDown(object o, MouseButtonEventArgs s)
        {
            // ClickCount must be exactly 1, so a double click does not open the browser again.
            if (s.ClickCount == 1 && o is RenravelTextBlock textBlock)
            {
                WebUtil.OpenDefaultBrowser(Convert.ToString(textBlock.ToolTip));
            }
        }
    }
}
