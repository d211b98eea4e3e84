using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the BehaviorListEditorViewModel view model.
    /// </summary>
    public interface IBehaviorListEditorView : IView
    {
    }
}
