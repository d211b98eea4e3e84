/*
 * Pairs a process node with the diagram connection that led to it within a path, and both are
 * required to be non-null. The pair has value equality, so instances with the same node and
 * connection compare and hash alike.
 */
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public class ProcessPathNodeSource
    {
        private readonly IDiagramConnection _connection;
        private readonly IProcessNode _node;
        public IProcessNode Node
        {
            get { return _node; }
        }

        public IDiagramConnection Connection
        {
            get { return _connection; }
        }

        public ProcessPathNodeSource([NotNull]IProcessNode node,[NotNull] IDiagramConnection connection)
        {
            Guard.NullArgument(node, "node");
            Guard.NullArgument(connection, "connection");
            _node = node;
            _connection = connection;
        }

        public bool Equals(ProcessPathNodeSource other)
        {
            // The static object.Equals defers to the node and connection types' own Equals
            // overrides.
            return Equals(_connection, other._connection) && Equals(_node, other._node);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            // Filters out null and other types before the typed overload reads the other
            // instance's fields.
            return other is ProcessPathNodeSource && Equals((ProcessPathNodeSource) other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the connection hash times 397 with the node hash by XOR, and unchecked
                // lets the multiplication wrap. Because it uses the same two fields as Equals,
                // equal pairs always hash alike.
                return ((_connection != null ? _connection.GetHashCode() : 0)*397) ^ (_node != null ? _node.GetHashCode() : 0);
            }
        }
    }
}
