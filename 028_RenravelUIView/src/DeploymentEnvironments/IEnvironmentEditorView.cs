using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DeploymentEnvironments
{
    /// <summary>
    /// The view of the EnvironmentEditorViewModel view model.
    /// </summary>
    public interface IEnvironmentEditorView : IView
    {
    }
}
