using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the CreateFromNodeEditorViewModel view model.
    /// </summary>
    public interface ICreateFromNodeEditorView : IView
    {
    }
}
