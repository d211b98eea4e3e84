namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Says whether a type member is a variable or a method.
    /// </summary>
    public enum MemberType
    {
        /// <summary>
        /// Member is a variable (field/property/attribute)
        /// </summary>
        Variable,
        /// <summary>
        /// Member is a method
        /// </summary>
        Method,
    }
}
