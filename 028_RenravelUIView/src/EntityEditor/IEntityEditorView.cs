using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the EntityEditorViewModel view model.
    /// </summary>
    public interface IEntityEditorView : IView
    {
    }
}
