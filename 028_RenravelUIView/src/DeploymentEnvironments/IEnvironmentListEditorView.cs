using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DeploymentEnvironments
{
    /// <summary>
    /// The view of the EnvironmentListEditorViewModel view model.
    /// </summary>
    public interface IEnvironmentListEditorView : IView
    {
    }
}
