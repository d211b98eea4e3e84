using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the CategoryIconEditorViewModel view model.
    /// </summary>
    public interface ICategoryIconEditorView : IView
    {
    }
}
