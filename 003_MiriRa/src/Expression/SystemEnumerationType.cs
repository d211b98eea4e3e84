namespace MiriRa.Expression
{
    /// <summary>
    /// This is a list of all the supported system enumerations in the expression language.
    /// </summary>
    public enum SystemEnumerationType
    {
        /// <summary>
        /// Access to a list of the names of all Views in the domain service.
        /// </summary>
        Views,

        /// <summary>
        /// Access to a list of the names of all the Translation keys in the domain service.
        /// </summary>
        TranslationKeys,

        /// <summary>
        /// Access to a list of the names of all Resources in the domain service.
        /// </summary>
        Resources,

        /// <summary>
        /// Access to the list of known validators.
        /// </summary>
        ValidationResult
    }
}
