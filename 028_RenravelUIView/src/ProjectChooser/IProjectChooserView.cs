using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProjectChooser
{
    /// <summary>
    /// The view of the ProjectChooserViewModel view model.
    /// </summary>
    public interface IProjectChooserView : IView
    {
    }
}
