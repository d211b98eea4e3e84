using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.NamespaceExplorer
{
    /// <summary>
    /// The view of the MoveEntityViewModel view model.
    /// </summary>
    public interface IMoveEntityView : IView
    {
    }
}
