using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the CustomIlNodeEditorViewModel view model.
    /// </summary>
    public interface ICustomIlNodeEditorView : IView
    {
    }
}
