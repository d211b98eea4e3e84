using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProjectChooser
{
    /// <summary>
    /// The view of the ProjectChooserMenuItemViewModel view model.
    /// </summary>
    public interface IProjectChooserMenuItemView : IView
    {
    }
}
