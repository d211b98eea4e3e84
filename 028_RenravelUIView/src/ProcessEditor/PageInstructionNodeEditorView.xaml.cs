/*
 * A WPF user control for the page instruction node editor. It keeps its view model in DataContext
 * and raises a change notification only when a different model is assigned.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class PageInstructionNodeEditorView : ViewUserControlBase, IPageInstructionNodeEditorView
    {
        public IPageInstructionNodeEditorViewModel ViewModel
        {
            // The cast throws if DataContext holds an object of another type. A null DataContext
            // simply yields null.
            get { return (IPageInstructionNodeEditorViewModel)DataContext; }
            set
            {
                if(Equals(ViewModel, value))
                {
                    return;
                }
                DataContext = value;
                OnPropertyChanged(() => ViewModel);
            }
        }
        public PageInstructionNodeEditorView()
        {
            InitializeComponent();
        }
    }
}
