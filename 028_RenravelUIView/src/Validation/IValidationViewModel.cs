/*
 * Declares the validation view model. It offers an edit command, a command to ignore a checked
 * ValidationResult, and a severity filter picked from a get-only list of options.
 */
using Renravel.Infrastructure.Composition;
using MiriRa.Entity;
using MiriRa.Validation;
using System.Collections.ObjectModel;
using Prism.Commands;

namespace Renravel.UI.View.Validation
{
    public interface IValidationViewModel : IViewModel, IProjectProviderViewModel
    {
        DelegateCommand EditCommand { get; set; }
        DelegateCommand<ValidationResult> IgnoreCheckedCommand { get; }
        bool IsImplementationProject { get; }
        SeverityFilterOption SeverityFilterOption { get; set; }
        ObservableCollection<SeverityFilterOption> SeverityFilterOptions { get; }
		/// <summary>
		/// Selects the filter by ValidationSeverity rather than by option object.
		/// </summary>
		void SetFilterOption(ValidationSeverity validationSeverity);
    }
}
