// Stands in for WPF's System.Windows.Controls.ValidationResult (PresentationFramework), which Mono lacks: MiriRa's
// EntityDefinitionService returns it from ValidateDataEntries/ValidateDataEntry, so without it the class cannot load.
// Only the members MiriRa calls. Headless tests only; the studio builds against the real WPF.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Controls
{
    public class ValidationResult
    {
        public ValidationResult(bool isValid, object errorContent)
        {
            IsValid = isValid;
            ErrorContent = errorContent;
        }

        public static ValidationResult ValidResult { get; } = new ValidationResult(true, null);

        public bool IsValid { get; }

        public object ErrorContent { get; }
    }
}
