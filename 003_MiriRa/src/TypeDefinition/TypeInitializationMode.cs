namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Specifies the sophistication level of the initialization required to initialize some object
    /// </summary>
    public enum TypeInitializationMode
    {
        /// <summary>
        /// Type initialization mode corresponds to the type containing no user specified properties
        /// </summary>
        Simple,
        /// <summary>
        /// Type initialization mode corresponds to the type containing one or more user specified properties
        /// </summary>
        Complex,
        /// <summary>
        /// Type initialization mode corresponds to a type that has not directly specified property values
        /// </summary>
        NoProperties,
        /// <summary>
        /// Type should not be initialized automatically.  Manual initialization is required.
        /// </summary>
        NotInitializable,
        AssignTypeToValue,
    }
}
