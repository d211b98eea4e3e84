using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the EventListEditorViewModel view model.
    /// </summary>
    public interface IEventListEditorView : IView
    {
    }
}
