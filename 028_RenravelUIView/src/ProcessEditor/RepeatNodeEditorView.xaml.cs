/*
 * Code-behind for the repeat-node editor control. The constructor loads the markup, and ViewModel
 * reads and writes the control's DataContext, so assigning a view model is what gives the markup
 * its binding source.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;
using JetBrains.Annotations;

namespace Renravel.UI.View.ProcessEditor
{
    [PublicAPI]
    public partial class RepeatNodeEditorView : ViewUserControlBase, IRepeatNodeEditorView
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RepeatNodeEditorView()
        {
            InitializeComponent();
        }

        public IRepeatNodeEditorViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (IRepeatNodeEditorViewModel) DataContext;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => DataContext = value;
        }
    }
}
