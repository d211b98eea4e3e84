using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProjectEditor
{
    /// <summary>
    /// The view of the ProjectModelSelectorViewModel view model.
    /// </summary>
    public interface IProjectModelSelectorView : IView
    {
    }
}
