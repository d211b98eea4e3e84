using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the EntityDetailDiagramViewModel view model.
    /// </summary>
    public interface IEntityDetailDiagramView : IView
    {
    }
}
