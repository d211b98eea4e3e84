using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the ProcessTemplateEditorViewModel view model.
    /// </summary>
    public interface IProcessTemplateEditorView : IView
    {
    }
}
