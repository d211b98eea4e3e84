using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ResourceEditor
{
    /// <summary>
    /// The view of the ResourceFileEditorViewModel view model.
    /// </summary>
    public interface IResourceFileEditorView : IView
    {
    }
}
