/*
 * Value object marking where a path section begins: the diverging node and the connection that
 * leaves it. Two boundaries are equal when both the node and the connection match. The hash code
 * combines the same two members, so equal boundaries always hash alike.
 */
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    internal class PathSectionBoundary
    {
        public PathSectionBoundary(IProcessNode divergingNode, IDiagramConnection divergingConnection)
        {
            this.DivergingNode = divergingNode;
            this.DivergingConnection = divergingConnection;
        }

        public IDiagramConnection DivergingConnection { get; private set; }
        public IProcessNode DivergingNode { get; private set; }

        public bool Equals(PathSectionBoundary other) =>
            Equals(this.DivergingConnection, other.DivergingConnection) &&
            Equals(this.DivergingNode, other.DivergingNode);

        public override bool Equals(object otherObject)
        {
            if (otherObject == null)
            {
                return false;
            }

            if (ReferenceEquals(this, otherObject))
            {
                return true;
            }

            return otherObject is PathSectionBoundary other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR makes the order of the two members matter, and
                // unchecked lets the product wrap instead of throwing.
                return ((this.DivergingConnection != null ? this.DivergingConnection.GetHashCode() : 0) * 397) ^ (this.DivergingNode != null ? this.DivergingNode.GetHashCode() : 0);
            }
        }
    }
}
