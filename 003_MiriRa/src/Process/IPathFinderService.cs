/*
 * Computes a collection of node paths through a process diagram, starting from a given node.
 */
#region

using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    public interface IPathFinderService
    {
        ProcessNodePathCollection Process(IProcessDiagramModel diagramModel, IProcessNode startNode);
    }
}
