/*
 * Code-behind for the parameter list editor view, which stores its view model as the control's
 * DataContext.
 */
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// Interaction logic for ParameterListEditorView.xaml
    /// </summary>
    public partial class ParameterListEditorView : IParameterListEditorView
    {
        public IParameterListEditorViewModelBase ViewModel
        {
            // The as cast yields null whenever DataContext is not an
            // IParameterListEditorViewModelBase.
            get => DataContext as IParameterListEditorViewModelBase;

            set
            {
                // An equal view model is ignored, so OnPropertyChanged runs only when DataContext
                // actually changes.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterListEditorView"/> class.
        /// </summary>
        public ParameterListEditorView() => InitializeComponent();

        #endregion
    }
}
