using System.ComponentModel;
using PropertyChanged;
using MiriRa.Process;

namespace Renravel.UI.View.UnitTest
{
    /// <summary>
    /// This is a display object for a test result within the unit test results summary
    /// </summary>
    public class UnitTestResultsDisplayItem : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// PropertyChanged.Fody weaves notification into the auto-properties through this event, so
        /// IsExpanded updates reach the view without hand-written setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public UnitTestResult TestResult { get; set; }

        /// <summary>
        /// Set by the summary view model for the first result when no validation problems exist.
        /// </summary>
        public bool IsExpanded { get; set; }

        #endregion

        #region Constructor
        public UnitTestResultsDisplayItem(UnitTestResult testResult)
        {
            this.TestResult = testResult;
        }

        #endregion
    }
}
