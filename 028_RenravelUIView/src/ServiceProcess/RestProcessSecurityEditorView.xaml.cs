/*
 * Code-behind for a WPF user control that exposes its DataContext as a typed view model and passes
 * each newly assigned one to a child control's OnViewModelChanged.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    public partial class RestProcessSecurityEditorView : ViewUserControlBase, IRestProcessSecurityEditorView
    {
        #region Construction

        public RestProcessSecurityEditorView()
        {
            InitializeComponent();
        }

        #endregion




        #region Public Properties

        public IRestProcessSecurityEditorViewModel ViewModel
        {
            // Returns null when the DataContext is unset or of another type.
            get { return DataContext as IRestProcessSecurityEditorViewModel; }
            set
            {
                // Skipping an equal value keeps the child control from being notified again when
                // the same view model is reassigned.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                // The new DataContext is activated straight away. A value that is not an
                // IViewModel passes null.
                RestProcessSecurityEditorViewControl.OnViewModelChanged(DataContext as IViewModel);
            }
        }

        #endregion
    }
}
