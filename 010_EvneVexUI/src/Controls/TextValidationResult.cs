namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Concrete instance of the validation result class.
    /// </summary>
    public class TextValidationResult : TextValidationResultBase
    {
        /// <summary>
        /// Instantiates a new <c>TextValidationResult</c> instance encapsulating a failure.
        /// </summary>
        /// <param name="error">The error associated with the failure.</param>
        TextValidationResult(string error)
            : base(error)
        {
        }


        /// <summary>
        /// Success instance of the result.
        /// </summary>
        public static TextValidationResult Success { get; } = new TextValidationResult(string.Empty);


        /// <summary>
        /// Creates an instance where <see cref="TextValidationResult.IsValid" /> is false.
        /// </summary>
        /// <param name="error">The reason for the invalid value.  If null or empty this instance will still
        /// operate as if validation succeeded.</param>
        /// <returns>The newly created instance.</returns>
        public static TextValidationResult Failure(string error)
        {
            // A null or empty error produces a result whose IsValid is true, so this is not a
            // guaranteed failure.
            return new TextValidationResult(error);
        }
    }
}
