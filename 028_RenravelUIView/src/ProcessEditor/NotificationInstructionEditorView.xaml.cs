/*
 * Code-behind for the notification instruction editor. It keeps its view model in DataContext, so
 * the XAML bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using Prism.Events;
using Binding = System.Windows.Data.Binding;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class NotificationInstructionEditorView : ViewUserControlBase, INotificationInstructionEditorView
    {
        public INotificationInstructionEditorViewModel ViewModel
        {
            // A DataContext of any other type throws InvalidCastException here, while a null
            // DataContext yields null.
            get => (INotificationInstructionEditorViewModel) DataContext;
            set
            {
                // Assigning the same model again leaves DataContext alone and raises no
                // PropertyChanged.
                if (Equals(ViewModel, value))
                    return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
                
            }
        }

        public NotificationInstructionEditorView()
        {
            InitializeComponent();
        }
    }
}
