/*
 * Decides whether a connection may be drawn between two connectables. A connectable may never
 * connect to itself. A connection that ends on a process node must also join two ends with the
 * same nesting parent. Any exception is logged with both endpoints and then rethrown.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    /// Provides connection validation for process world nodes
    /// </summary>
    [UsedImplicitly]
    public class ConnectionValidator : IConnectionValidator
    {
        /// <summary>
        /// Validates a connection between two nodes
        /// </summary>
        public bool IsValid(IDiagramModel diagram, IDiagramConnectable connectionFrom, IDiagramConnectable connectionTo, bool ignoreRepeatedConnections)
        {
            try
            {
                // A process-node target is accepted only when both ends share a parent; any other
                // target skips the parent check.
                if (connectionFrom != connectionTo
                    && connectionTo is IProcessNode
                    && !NodesHaveSameParent(connectionFrom, connectionTo)) return false;

                return connectionFrom != connectionTo;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"determining whether connection from node [{connectionFrom}] to node [{connectionTo}] is valid");
                throw;
            }
        }

        /// <summary>
        /// Resets the last validation details.
        /// </summary>
        public void ResetLastValidationDetails()
        {
        }

        /// <summary>
        /// A connectable that does not implement INestableNode counts as top level, so it matches
        /// only a nestable node whose Parent is null. For example, a source nested under group G
        /// with a non-nestable target gives false, while two non-nestable ends give true.
        /// </summary>
        private static bool NodesHaveSameParent(IDiagramConnectable fromConnectable, IDiagramConnectable toConnectable)
        {
            var nestableFrom = fromConnectable as INestableNode;
            var nestableTo = toConnectable as INestableNode;

            if (nestableFrom != null
                && nestableTo != null)
            {
                if (nestableFrom.Parent != nestableTo.Parent) return false;
            }
            else if (nestableTo == null
                     && nestableFrom != null)
            {
                if (nestableFrom.Parent != null) return false;
            }
            else if (nestableTo != null
                     && nestableTo.Parent != null)
            {
                return false;
            }

            return true;
        }
    }
}
