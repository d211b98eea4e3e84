using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor.EventLookup
{
    /// <summary>
    /// The view of the EventLookupNodeEditorViewModel view model.
    /// </summary>
    public interface IEventLookupNodeEditorView : IView
    {
    }
}
