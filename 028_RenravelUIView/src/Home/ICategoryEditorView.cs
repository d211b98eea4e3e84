using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
    /// <summary>
    /// The view of the CategoryEditorViewModel view model.
    /// </summary>
    public interface ICategoryEditorView : IView
    {
    }
}
