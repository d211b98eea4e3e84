#region

using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// Defines an interface to a service that can build connections on connection points.
    /// </summary>
    public interface IConnectionPointConnectionBuilder
    {
        /// <summary>
        /// Builds a connection from the specified source connection point <paramref name="fromConnectionPoint"/>.
        /// </summary>
        /// <param name="fromConnectionPoint">The source connection point.</param>
        /// <returns>
        /// A connection from the specified source connection point <paramref name="fromConnectionPoint"/>.
        /// </returns>
        IDiagramConnection CreateConnectionFrom(IDiagramConnectionPoint fromConnectionPoint);

        /// <summary>
        /// Builds a connection to the specified target connection point <paramref name="toConnectionPoint"/>.
        /// </summary>
        /// <param name="toConnectionPoint">The target connection point.</param>
        /// <returns>
        /// A connection to the specified target connection point <paramref name="toConnectionPoint"/>.
        /// </returns>
        IDiagramConnection CreateConnectionTo(IDiagramConnectionPoint toConnectionPoint);
    }
}
