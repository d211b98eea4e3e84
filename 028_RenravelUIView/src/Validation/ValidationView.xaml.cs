/*
 * Code-behind for the validation screen; its ViewModel property is a typed view of DataContext, so
 * setting either one changes what the other returns.
 */
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using MiriRa.Validation;
using Renravel.UI.Common.UserControls;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Renravel.UI.View.Validation
{
    public partial class ValidationView : ViewUserControlBase, IValidationView
    {
        public ValidationView()
        {
            InitializeComponent();
        }

        public IValidationViewModel ViewModel
        {
            // The cast throws if DataContext holds any other type; null passes through.
            get => (IValidationViewModel)DataContext;
            set
            {
                // object.Equals counts two nulls as equal, so assigning the current value again
                // returns early without notifying.
                if (Equals(ViewModel, value))
                {
                    return;
                }
     
                DataContext = value;
                OnPropertyChanged(() => ViewModel);
            }
        }
    }
}
