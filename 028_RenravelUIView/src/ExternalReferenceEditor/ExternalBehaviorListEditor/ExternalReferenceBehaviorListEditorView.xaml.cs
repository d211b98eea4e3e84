using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor.ExternalBehaviorListEditor;

/// <summary>
/// Interaction logic for ExternalReferenceBehaviorListEditorView.xaml
/// </summary>
public partial class ExternalReferenceBehaviorListEditorView : ViewUserControlBase, IExternalReferenceBehaviorListEditorView
{
    #region properties

    #region ViewModel   

    /// <summary>
    /// Backed by DataContext, so the view model is whatever the view currently binds to; a
    /// DataContext set elsewhere shows up here too.
    /// </summary>
    public IExternalReferenceBehaviorListEditorViewModel ViewModel
    {
        get { return (IExternalReferenceBehaviorListEditorViewModel)DataContext; }
        set
        {
            if (Equals(ViewModel, value))
                return;

            DataContext = value;
            // Runs only when the value actually changes, so reassigning the same view model does
            // not call OnViewModelChanged again.
            OnViewModelChanged(ViewModel);
        }
    }

    #endregion

    #endregion Properties

    #region constructors

    /// <summary>
    /// Creates a new instance of <see cref="ExternalReferenceBehaviorListEditorView"/>
    /// </summary>
    public ExternalReferenceBehaviorListEditorView()
    {
        InitializeComponent();
    }

    #endregion constructors
}
