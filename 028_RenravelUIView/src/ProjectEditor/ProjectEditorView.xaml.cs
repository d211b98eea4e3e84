/*
 * Code-behind for the project editor view. It exposes the view model as the control's DataContext,
 * so bindings in the markup resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using PropertyChanged;

namespace Renravel.UI.View.ProjectEditor
{
    [AddINotifyPropertyChangedInterface]
    public partial class ProjectEditorView : ViewUserControlBase, IProjectEditorView
    {
        public IProjectEditorViewModel ViewModel
        {
            // This cast throws if DataContext holds an object that does not implement
            // IProjectEditorViewModel.
            get { return (IProjectEditorViewModel)DataContext; }
            set
            {
                // Skips the assignment when the view model is unchanged, so bindings are not
                // needlessly re-evaluated.
                if (Equals(ViewModel, value))
                {
                    return;
                }
                DataContext = value;
            }
        }

        public ProjectEditorView()
        {
            InitializeComponent();
        }
 
    }
}
