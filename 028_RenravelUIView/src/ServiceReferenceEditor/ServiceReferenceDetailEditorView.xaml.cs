/*
 * Code-behind for the service reference detail editor view; the view model lives in DataContext,
 * so WPF bindings and the ViewModel property share one object.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public partial class ServiceReferenceDetailEditorView : ViewUserControlBase, IServiceReferenceDetailEditorView
    {
        #region property(s)

        #region public property(s)

        public IServiceReferenceDetailEditorViewModelBase ViewModel
        {
            get => (IServiceReferenceDetailEditorViewModelBase) DataContext;
            set
            {
                // An equal value is not reassigned, so setting the same view model leaves
                // DataContext untouched.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
            }
        }

        #endregion public property(s)

        #endregion property(s)

        #region constructor(s)/destructor

        public ServiceReferenceDetailEditorView()
        {
            // Loads the content defined in the XAML markup.
            InitializeComponent();
        }

        #endregion constructor(s)/destructor
    }
}
