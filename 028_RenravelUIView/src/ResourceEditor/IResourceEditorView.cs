using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ResourceEditor
{
    /// <summary>
    /// The view of the ResourceEditorViewModel view model.
    /// </summary>
    public interface IResourceEditorView : IView
    {
    }
}
