using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the EventEditorViewModel view model.
    /// </summary>
    public interface IEventEditorView : IView
    {
    }
}
