using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProjectChooser
{
    /// <summary>
    /// The view of the OpenProjectViewModel view model.
    /// </summary>
    public interface IOpenProjectView : IView
    {
    }
}
