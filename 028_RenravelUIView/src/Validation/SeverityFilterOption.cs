using MiriRa.Validation;

namespace Renravel.UI.View.Validation
{
    /// <summary>
    /// An entry of the validation screen's severity filter: the severity and how many results carry it.
    /// </summary>
    public class SeverityFilterOption
    {
        public ValidationSeverity Severity { get; }

        public int Count { get; }

        public string Description => $"{Severity} ({Count})";

        public SeverityFilterOption(ValidationSeverity severity, int count)
        {
            Severity = severity;
            Count = count;
        }
    }
}
