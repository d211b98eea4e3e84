namespace MiriRa.Process
{
    /// <summary>
    /// Picks the serializer for a connection type from its type name, as held in
    /// IProcessNodeConnection.Name.
    /// </summary>
    public interface IProcessNodeConnectionXmlSerializerFactory
    {
        #region Methods

        /// <summary>
        ///     Creates a deserializer for the specified node connection type.
        /// </summary>
        /// <param name="connectionTypeName">The TYpe name of the node to create a deserializer for.</param>
        /// <returns>A deserializer of the specified type.</returns>
        IProcessNodeConnectionXmlSerializer CreateSerializer(string connectionTypeName);

        #endregion
    }
}
