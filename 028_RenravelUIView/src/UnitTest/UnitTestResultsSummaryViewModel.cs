/*
 * Holds the validation messages and test results shown in the summary, and replaces or clears both
 * lists together. Each test result is wrapped in a display item, so every row keeps its own
 * expanded state. ValidationsExist is raised by hand whenever the validations change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using MiriRa.Process;
using Microsoft.Win32;
using System.Collections.Generic;
using IView = Renravel.Infrastructure.Composition.IView;

namespace Renravel.UI.View.UnitTest
{
    public class UnitTestResultsSummaryViewModel : ViewModelBase, IUnitTestResultsSummaryViewModel
    {
        #region Properties

        private ObservableCollection<UnitTestResultsDisplayItem> _testResults;
        public ObservableCollection<UnitTestResultsDisplayItem> TestResults
        {
            // Created on first read, so it is never null; updates clear and refill this one
            // instance rather than replacing it.
            get { return _testResults ?? (_testResults = new ObservableCollection<UnitTestResultsDisplayItem>()); }
        }

        private ObservableCollection<UnitTestValidationResult> _validationResults;
        public ObservableCollection<UnitTestValidationResult> ValidationResults
        {
            get { return _validationResults ?? (_validationResults = new ObservableCollection<UnitTestValidationResult>()); }
        }

        /// <summary>
        /// Computed from ValidationResults, so it raises no change of its own; the methods below
        /// raise it after changing the validations.
        /// </summary>
        public bool ValidationsExist => ValidationResults.Any();

        #endregion

        #region Constructors

        public UnitTestResultsSummaryViewModel(IUnitTestResultsSummaryView view) : base(view)
        {
        }
        #endregion

        #region Public Methods

        public void UpdateResults(IEnumerable<UnitTestValidationResult> validationResults, IEnumerable<UnitTestResult> testResults)
        {
            this.ValidationResults.Clear();
            this.ValidationResults.AddRange(validationResults);
            // Raised right after the validations are refilled, so bindings to ValidationsExist see
            // the new count before the test results are rebuilt.
            this.OnPropertyChanged(nameof(this.ValidationsExist));

            this.TestResults.Clear();
            this.TestResults.AddRange(
                testResults.Select(result => new UnitTestResultsDisplayItem(result)));

            // Only with no validation messages and at least one result does the first result start
            // expanded; for example, 0 validations and 3 results expands the first of the three,
            // while 1 validation leaves all three collapsed.
            if (!ValidationResults.Any() && TestResults.Any())
            {
                // Expand the first test result
                TestResults.First().IsExpanded = true;
            }
        }

        public void ClearResults()
        {
            this.ValidationResults.Clear();
            this.TestResults.Clear();

            this.OnPropertyChanged(nameof(this.ValidationsExist));
        }

        #endregion
    }
}
