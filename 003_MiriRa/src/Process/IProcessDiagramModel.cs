using System.Collections.Generic;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    /// A diagram model from Mindscape WPF Diagramming, extended with the process's diagram context
    /// and pluggable handlers for connections and nodes.
    /// </summary>
    public interface IProcessDiagramModel : IDiagramModel, IProcessDiagramContextProvider
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the object controlling relocation of connection bendpoints.
        /// </summary>
        IDiagramConnectionRelocator ConnectionRelocator { get; set; }

        /// <summary>
        ///     Gets or sets the object controlling removal of connections.
        /// </summary>
        IDiagramConnectionRemover ConnectionRemover { get; set; }

        /// <summary>
        ///     Gets or sets the object controlling the creation of connections.
        /// </summary>
        IDiagramConnectionBuilder DefaultConnectionBuilder { get; set; }

        /// <summary>
        ///     Gets or sets the object controlling removal of nodes.
        /// </summary>
        IDiagramNodeRemover NodeRemover { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Retrieves the nodes of this model starting from the starting node.
        /// </summary>
        /// <returns>The nodes in execution order.</returns>
        IEnumerable<IProcessNode> RetrieveNodesInExecutionOrder();

        /// <summary>
        /// Returns the node that execution begins from; RetrieveNodesInExecutionOrder starts here.
        /// </summary>
        IDiagramNode RetrieveStartNode();

        #endregion
    }
}
