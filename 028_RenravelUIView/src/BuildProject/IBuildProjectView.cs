using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.BuildProject
{
    /// <summary>
    /// The view of the BuildProjectViewModel view model.
    /// </summary>
    public interface IBuildProjectView : IView
    {
    }
}
