/*
 * Code-behind for the gRPC service process editor view, which keeps its view model in the
 * control's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Identifiers;
using Renravel.UI.Common.UserControls;


namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// Interaction logic for GrpcServiceProcessEditorView.xaml
    /// </summary>
    public partial class GrpcServiceProcessEditorView : IGrpcServiceProcessEditorView
    {
        public IGrpcServiceProcessEditorViewModel ViewModel
        {
            // Because of the as cast, the getter returns null when DataContext holds anything
            // other than an IGrpcServiceProcessEditorViewModel.
            get => DataContext as IGrpcServiceProcessEditorViewModel;

            set
            {
                // Assigning the view model already in place returns early, so no redundant change
                // notification is raised.
                if(Equals(ViewModel, value))
                    return;

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="GrpcServiceProcessEditorView"/> class.
        /// </summary>
        public GrpcServiceProcessEditorView() => InitializeComponent();

        #endregion
    }
}
