/*
 * Process node that can be placed under a parent that is positionable in a diagram.
 */
#region

using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    public interface INestableNode : IProcessNode
    {
        void SetParent(IDiagramPositionable parent);
    }
}
