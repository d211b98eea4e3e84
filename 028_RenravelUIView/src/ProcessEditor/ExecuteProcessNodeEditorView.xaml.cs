/*
 * Code-behind for the execute process node editor view. It keeps its view model in DataContext, so
 * XAML bindings resolve against it.
 */
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// View for the execute process node editor.
    /// </summary>
    public partial class ExecuteProcessNodeEditorView : ViewUserControlBase, IExecuteProcessNodeEditorView
    {
        #region Properties

        public new IExecuteProcessNodeEditorViewModel ViewModel
        {
            get
            {
                return (IExecuteProcessNodeEditorViewModel) DataContext;
            }
            set
            {
                // Assigning the same view model returns early, so no redundant ViewModel
                // notification is raised.
                if (Equals(ViewModel, value))
                    return;
                DataContext = value;
                OnPropertyChanged("ViewModel");
            }
        }
        #endregion

        #region Constructor

        public ExecuteProcessNodeEditorView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
