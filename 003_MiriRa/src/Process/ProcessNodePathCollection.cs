using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
    /// <summary>
    /// A collection of paths between nodes. It contains all the paths found during a process node discovery, 
    /// for the selected node and all of its decendant nodes.
    /// </summary>
    public class ProcessNodePathCollection
    {
        private readonly List<ProcessNodePath> _paths;

        public List<ProcessNodePath> Paths
        {
            get { return _paths; }
        }

        /// <summary>
        /// Keeps the given list rather than a copy, so later changes to it show up in Paths.
        /// </summary>
        public ProcessNodePathCollection([NotNull]List<ProcessNodePath> paths)
        {
            Guard.NullArgument(paths, "paths");
            _paths = paths;
        }

        /// <summary>
        /// Finds all the paths between our current node and its entry points,
        /// in which the supplied node exists.
        /// </summary>
        /// <param name="node">The node we're looking for.</param>
        /// <returns>Matching paths containing the node.</returns>
        public List<ProcessNodePath> ContainingPaths([NotNull]IProcessNode node)
        {
            try
            {
                Guard.NullArgument(node, "node");
                // Returns a new list, empty when no path holds the node.
                return _paths.Where(path => path.Contains(node)).ToList();
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding all paths in which the node [{0}] exists", node);
                throw;
            }
        }
    }
}
