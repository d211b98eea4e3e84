using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProjectEditor
{
    /// <summary>
    /// The view of the ProjectEditorViewModel view model.
    /// </summary>
    public interface IProjectEditorView : IView
    {
    }
}
