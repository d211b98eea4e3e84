using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    /// <summary>
    /// Picks the node serializer for an XML node name; the diagram context is passed so the nodes
    /// it deserializes are bound to it.
    /// </summary>
    public interface IProcessNodeXmlSerializerFactory
    {
        #region Methods

        /// <summary>
        ///     Creates a deserializer for the specified node type.
        /// </summary>
        /// <param name="nodeName">The name of the node to create a deserializer for.</param>
        /// <returns>A deserializer of the specified type.</returns>
        IProcessNodeXmlSerializer CreateSerializer(string nodeName, IProcessDiagramContext processDiagramContext);

        #endregion
    }
}
