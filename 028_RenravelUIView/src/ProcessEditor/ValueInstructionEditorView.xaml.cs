/*
 * Code-behind for a WPF user control that exposes its DataContext as a typed view model property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class ValueInstructionEditorView : ViewUserControlBase, IValueInstructionEditorView
    {
        #region Properties

        public IValueInstructionEditorViewModel ViewModel
        {
            get
            {
                // A plain cast, so a DataContext of another non-null type throws
                // InvalidCastException.
                return (IValueInstructionEditorViewModel)DataContext;
            }
            set
            {
                // Assigning the current view model again does nothing; otherwise
                // OnViewModelChanged receives the new value after DataContext is set.
                if (Equals(ViewModel, value))
                    return;

                DataContext = value;
                OnViewModelChanged(ViewModel);
            }
        }

        #endregion

        #region ctor

        public ValueInstructionEditorView()
        {
            InitializeComponent();
        }

        #endregion

    }
}
