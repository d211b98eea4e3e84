/*
 * Gives the generic tag-list editor view model a concrete form for view element container
 * definitions, exposed through its own interface; the constructor only passes the view on.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Renravel.UI.View.ViewEditor
{
    public class ViewElementContainerTagListEditorViewModel : Renravel.UI.View.EntityEditor.TagListEditorViewModel<MiriRa.View.IViewElementContainerDefinition>, IViewElementContainerTagListEditorViewModel
    {
        #region Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementContainerTagListEditorViewModel(Renravel.UI.View.EntityEditor.ITagListEditorView view)
            : base(view)
        { }

        #endregion
    }
}
