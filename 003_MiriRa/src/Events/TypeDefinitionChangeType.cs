namespace MiriRa.Events
{
    /// <summary>
    ///     Specifies the type of change for a TypeDefinitionChangeEvent.
    /// </summary>
    public enum TypeDefinitionChangeType
    {
        /// <summary>
        ///     A notification that a type has been added.
        /// </summary>
        TypeAdded,

        /// <summary>
        ///     A notification that a type has been updated.
        /// </summary>
        TypeUpdated
    }
}
