/*
 * WPF view for the external process editor that keeps its view model in DataContext. Assigning a
 * different view model replaces the DataContext and raises a change notification for ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalProcessEditor;

public partial class ExternalProcessEditorView : ViewUserControlBase, IExternalProcessEditorView
{
    #region Properties

    public IExternalProcessEditorViewModel ViewModel
    {
        get => (IExternalProcessEditorViewModel)DataContext;
        set
        {
            if (Equals(ViewModel, value)) return;

            DataContext = value;

            OnPropertyChanged(nameof(ViewModel));
        }
    }

    #endregion

    #region Constructors

    public ExternalProcessEditorView()
    {
        InitializeComponent();
    }

    #endregion
}
