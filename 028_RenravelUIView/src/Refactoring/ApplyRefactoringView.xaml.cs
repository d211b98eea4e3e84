using System.Windows;
using System.Windows.Controls;

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Refactoring
{
    /// <summary>
    /// Interaction logic for ApplyRefactoringView.xaml
    /// </summary>
    public partial class ApplyRefactoringView : ViewUserControlBase, IApplyRefactoringView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyRefactoringView" /> class.
        /// </summary>
        public ApplyRefactoringView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets or gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public IApplyRefactoringViewModel ViewModel
        {
            get
            {
                return (IApplyRefactoringViewModel)this.DataContext;
            }

            set
            {
                // Assigning the same view model again returns early, so the view is not told about
                // an update that did not happen.
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;

                // The view model is read back through the named root control after DataContext is
                // set, so the value passed is the one now bound rather than the raw argument.
                this.OnViewModelChanged(this.ApplyRefactoringViewControl.ViewModel);
            }
        }
    }
}
