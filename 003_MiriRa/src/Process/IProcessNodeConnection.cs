using Renravel.Common.Identifiers;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    /// A line between two nodes. The Previous* points remember earlier ends so a moved connection
    /// can be put back or re-routed.
    /// </summary>
    public interface IProcessNodeConnection
        : ISelectableElement, IIdentifierProvider, IDiagramConnection
    {
        #region Properties

        /// <summary>
        /// Where the connection leaves its source node.
        /// </summary>
        DiagramConnectionPoint FromConnectionPoint { get; set; }

        /// <summary>
        ///     Gets or sets the connection Id.
        /// </summary>
        Identifier Id { get; set; }

        /// <summary>
        ///     Gets the name of the connection type.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Source point before the latest change.
        /// </summary>
        DiagramConnectionPoint PreviousFromConnectionPoint { get; set; }

        /// <summary>
        /// Target point before the latest change.
        /// </summary>
        DiagramConnectionPoint PreviousToConnectionPoint { get; set; }

        /// <summary>
        /// Where the connection enters its target node.
        /// </summary>
        DiagramConnectionPoint ToConnectionPoint { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Recomputes the route of the connection between its points.
        /// </summary>
        void ApplyPathfinder();

        /// <summary>
        ///     Makes a detached copy of this node.
        /// </summary>
        /// <returns>A new, detached node.</returns>
        IProcessNodeConnection CloneConnection();

        #endregion
    }
}
