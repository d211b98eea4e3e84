using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the ViewElementDetailDiagramViewModel view model.
    /// </summary>
    public interface IViewElementDetailDiagramView : IView
    {
    }
}
