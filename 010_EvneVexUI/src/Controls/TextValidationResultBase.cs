using System.Diagnostics;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Encapsulation of text validation results.
    /// </summary>
    [DebuggerDisplay("{GetDebugDisplay()}")]
    public abstract class TextValidationResultBase : ITextValidationResult
    {
        /// <summary>
        /// Instantiates a new instance and assigns the error if provided.
        /// </summary>
        protected TextValidationResultBase(string error = null)
        {
            // A null error is normalised to empty, so Error is never null after construction and a
            // null argument means valid.
            this.Error = error ?? string.Empty;
        }


        /// <summary>
        /// Gets or sets the error associated with this instance prior to being validated.  If the error is
        /// null then the text will be assigned to the target property.
        /// </summary>
        public string Error { get; protected set; }


        /// <summary>
        /// Gets whether the instance is valid or not.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(Error);


        /// <summary>
        /// Backs the DebuggerDisplay attribute on the class and shows the error only when the
        /// result is invalid.
        /// </summary>
        protected virtual string GetDebugDisplay()
        {
            return IsValid ? $"IsValid = True" : $"IsValid = False, Error = {this.Error}";
        }
    }


    /// <summary>
    /// Encapsulation of text validation results.
    /// </summary>
    public abstract class TextValidationResultBase<TResult> : TextValidationResultBase
                               where TResult : TextValidationResultBase<TResult>, new()
    {
        /// <summary>
        /// The base constructor stores an empty Error, and it is then overwritten here, so a null
        /// or empty argument still yields a valid result.
        /// </summary>
        public static TResult Failure(string error)
        {
            var result = new TResult();
            result.Error = error;

            return result;
        }


        /// <summary>
        /// Copies only the error text from another result of any type; a null otherResult throws.
        /// </summary>
        public static TResult Failure(ITextValidationResult otherResult)
        {
            return Failure(otherResult.Error);
        }
    }
}
