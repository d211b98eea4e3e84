/*
 * Holds the outcome of validating text: a validity flag and an error string.
 */
namespace EvneVex.UI.Controls
{
    public interface ITextValidationResult
    {
        string Error { get; }
        bool IsValid { get; }
    }
}
