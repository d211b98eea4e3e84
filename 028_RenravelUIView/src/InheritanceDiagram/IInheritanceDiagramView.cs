using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.InheritanceDiagram
{
    /// <summary>
    /// The view of the InheritanceDiagramViewModel view model.
    /// </summary>
    public interface IInheritanceDiagramView : IView
    {
    }
}
