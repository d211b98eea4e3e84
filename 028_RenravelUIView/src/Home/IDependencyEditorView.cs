using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
    /// <summary>
    /// The view of the DependencyEditorViewModel view model.
    /// </summary>
    public interface IDependencyEditorView : IView
    {
    }
}
