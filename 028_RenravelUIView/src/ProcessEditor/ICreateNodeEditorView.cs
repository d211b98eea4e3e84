using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the CreateNodeEditorViewModel view model.
    /// </summary>
    public interface ICreateNodeEditorView : IView
    {
    }
}
