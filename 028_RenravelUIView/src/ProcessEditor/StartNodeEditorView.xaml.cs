/*
 * Code-behind for the start-node editor control. The constructor loads the markup, and ViewModel
 * reads and writes the control's DataContext, so assigning a view model is what binds the markup
 * to it.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;
using JetBrains.Annotations;

namespace Renravel.UI.View.ProcessEditor
{
    [PublicAPI]
    public partial class StartNodeEditorView : ViewUserControlBase, IStartNodeEditorView
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StartNodeEditorView()
        {
            InitializeComponent();
        }

        public IStartNodeEditorViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (IStartNodeEditorViewModel) DataContext;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => DataContext = value;
        }
    }
}
