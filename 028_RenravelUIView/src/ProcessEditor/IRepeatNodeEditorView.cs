using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RepeatNodeEditorViewModel view model.
    /// </summary>
    public interface IRepeatNodeEditorView : IView
    {
    }
}
