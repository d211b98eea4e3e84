/*
 * Declares a unit test results summary that keeps test and validation results in observable
 * collections. Those collections can be cleared or refilled from new result sequences.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Renravel.Infrastructure.Composition;
using MiriRa.Process;


namespace Renravel.UI.View.UnitTest
{
    public interface IUnitTestResultsSummaryViewModel : 
        IViewModel
    {
        ObservableCollection<UnitTestResultsDisplayItem> TestResults { get; }
        ObservableCollection<UnitTestValidationResult> ValidationResults { get; }

        void ClearResults();
        /// <summary>
        /// Takes plain sequences; test results arrive as UnitTestResult but are exposed as
        /// UnitTestResultsDisplayItem.
        /// </summary>
        void UpdateResults(
            IEnumerable<UnitTestValidationResult> validationResults,
            IEnumerable<UnitTestResult> testResults);
    }    
}
