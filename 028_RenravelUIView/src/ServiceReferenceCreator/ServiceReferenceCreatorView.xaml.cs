/*
 * Code-behind for the service reference creator view: the typed ViewModel property stores the view
 * model in DataContext, which is what the XAML bindings read.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Common;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceCreator
{
    public partial class ServiceReferenceCreatorView : ViewUserControlBase, IServiceReferenceCreatorView
    {
        #region Property: ViewModel ----------------------------------------
        public IServiceReferenceCreatorViewModel ViewModel
        {
            // The cast assumes DataContext holds an IServiceReferenceCreatorViewModel or null.
            get { return (IServiceReferenceCreatorViewModel)DataContext; }
            set
            {
                // Assigning the same instance again returns early, so OnViewModelChanged fires
                // only on a real change.
                if ( Equals( ViewModel, value ) )
                {
                    return;
                }

                DataContext = value;
                OnViewModelChanged( ViewModel );
            }
        }
        #endregion

        #region Constructor ------------------------------------------------
        public ServiceReferenceCreatorView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
