/*
 * A WPF user control that keeps its view model in DataContext and exposes it through a typed
 * property, which notifies the base class whenever a different view model is assigned.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Interaction logic for RunEventNodeEditorView.xaml
    /// </summary>
    public partial class RunEventNodeEditorView : ViewUserControlBase, IRunEventNodeEditorView
    {
        #region Properties

        public new IRunEventNodeEditorViewModel ViewModel
        {
            get => (IRunEventNodeEditorViewModel)this.DataContext;
            set
            {
                // Assigning the same view model returns early, so DataContext is left as it is and
                // OnViewModelChanged is not raised again.
                if (Equals(ViewModel, value))
                {
                    return;
                }
                this.DataContext = value;
                OnViewModelChanged(this.ViewModel);
            }
        }
        #endregion

        #region Constructor

        public RunEventNodeEditorView()
            : base()
        {
            InitializeComponent();
        }

        #endregion
    }
}
