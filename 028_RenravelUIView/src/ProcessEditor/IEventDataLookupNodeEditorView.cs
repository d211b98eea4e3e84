using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the EventDataLookupNodeEditorViewModel view model.
    /// </summary>
    public interface IEventDataLookupNodeEditorView : IView
    {
    }
}
