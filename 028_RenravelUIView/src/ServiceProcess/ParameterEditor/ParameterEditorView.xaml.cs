namespace Renravel.UI.View.ServiceProcess.ParameterEditor
{
    using UI.Common.UserControls;
    using Infrastructure;
    using Infrastructure.Composition;

    /// <summary>
    /// Interaction logic for ParameterEditorView.xaml
    /// </summary>
    /// <seealso cref="Infrastructure.Composition.ViewUserControlBase" />
    /// <seealso cref="UI.View.ServiceProcess.ParameterEditor.IParameterEditorView" />
    public partial class ParameterEditorView : ViewUserControlBase, IParameterEditorView
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterEditorView"/> class.
        /// </summary>
        public ParameterEditorView()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public IParameterEditorViewModelBase ViewModel
        {
            // The getter reads DataContext, so any other object set as DataContext reads back as
            // null here.
            get { return DataContext as IParameterEditorViewModelBase; }
            set
            {
                // Reassigning the current view model returns early, so DataContext is not reset
                // and no change notification is raised.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;

                OnPropertyChanged(() => ViewModel);
            }
        }
        #endregion
    }
}
