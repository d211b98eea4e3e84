using System.Runtime.CompilerServices;

using Renravel.Infrastructure.Composition;

using JetBrains.Annotations;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Interaction logic for TestDecisionNodeEditorView.xaml
  /// </summary>
  public partial class TestDecisionNodeEditorView : ViewUserControlBase, ITestDecisionNodeEditorView
  {
    /// <inheritdoc />
    /// <exception cref="T:System.InvalidOperationException">Occurs if an attempt is made to cast the view model to an incorrect type.</exception>
    public new ITestDecisionNodeEditorViewModel ViewModel
    {
      // The view model lives in DataContext, so bindings and this property always agree; a
      // DataContext of another type makes the cast throw.
      get => (ITestDecisionNodeEditorViewModel) DataContext;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Skipping an unchanged value avoids resetting DataContext, which would rebind every
        // binding in the view.
        if (Equals(ViewModel, value))
        {
          return;
        }

        DataContext = value;
        // DataContext changes are not reported under the ViewModel name, so listeners are told
        // explicitly.
        OnPropertyChanged(nameof(ViewModel));
      }
    }

    /// <summary>Initializes a new instance of the <see cref="TestDecisionNodeEditorView" /> class.</summary>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">Occurs if the provides details have not been registered with MEF.</exception>
    /// <exception cref="System.InvalidOperationException">Occurs if there is a problem setting up the registered view.</exception>
    public TestDecisionNodeEditorView()
    {
      // Loads the XAML; the ProvidesView registration must exist or construction fails.
      InitializeComponent();
    }
  }
}
