/*
 * WPF code-behind whose ViewModel property is a typed view of DataContext. It only replaces
 * DataContext, and only raises a change notification, when the new model differs from the current
 * one.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class DisplayInstructionEditorView : ViewUserControlBase, IDisplayInstructionEditorView
    {
        public IDisplayInstructionEditorViewModel ViewModel
        {
            // DataContext must be null or implement IDisplayInstructionEditorViewModel, or this
            // cast throws.
            get => (IDisplayInstructionEditorViewModel)DataContext;
            set
            {
                if (Equals(ViewModel, value)) return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public DisplayInstructionEditorView()
        {
            InitializeComponent();
        }
    }
}
