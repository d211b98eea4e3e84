using System.Collections.Generic;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.View
{
    /// <summary>
    /// Removes nodes from a view diagram; forceDelete removes them even where the view would keep them.
    /// </summary>
    public interface IViewDiagramNodeRemover : IDiagramNodeRemover
    {
        void RemoveNodes(IDiagramModel model, IList<IDiagramNode> nodes, bool forceDelete);
    }
}
