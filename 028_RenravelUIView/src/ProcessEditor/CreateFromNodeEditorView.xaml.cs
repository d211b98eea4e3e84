/*
 * Code-behind for the create-from-node editor view, whose typed ViewModel property keeps the view
 * model in the control's DataContext and reports a change to the base class only when a different
 * instance is assigned.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Interaction logic for CreateFromNodeEditorView.xaml
    /// </summary>
    public partial class CreateFromNodeEditorView : ICreateFromNodeEditorView
    {
        #region Overrides of ViewUserControlBase

        public new ICreateFromNodeEditorViewModel ViewModel
        {
            get => (ICreateFromNodeEditorViewModel)DataContext;
            set
            {
                // Returning early on an equal instance keeps OnViewModelChanged from running twice
                // for one view model.
                if( Equals( ViewModel, value ) ) return;
                DataContext = value;
                OnViewModelChanged( ViewModel );
            }
        }

        #endregion

        #region Constructors

        public CreateFromNodeEditorView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
