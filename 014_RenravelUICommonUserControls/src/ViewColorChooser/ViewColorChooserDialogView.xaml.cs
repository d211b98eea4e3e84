/*
 * Code-behind for the colour chooser dialog view: its typed ViewModel property stores the view
 * model in DataContext, and assigning an equal value is skipped so DataContext is not reset.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
    public partial class ViewColorChooserDialogView : IViewColorChooserDialogView
    {
        public ViewColorChooserDialogView()
        {
            InitializeComponent();
        }

        public IViewColorChooserDialogViewModel ViewModel
        {
            get { return (IViewColorChooserDialogViewModel)DataContext; }
            set
            {
                if (Equals(ViewModel, value))
                    return;

                DataContext = value;
            }
        }
    }
}
