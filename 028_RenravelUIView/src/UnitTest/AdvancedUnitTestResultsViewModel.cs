namespace Renravel.UI.View.UnitTest
{
    using System.Windows;
    using System.Windows.Input;
    using System.Xml;

    using Renravel.Infrastructure.Composition;
    using Prism.Commands;

    /// <summary>
    /// provides view model for viewing renravel advanced unit test results
    /// </summary>
    public class AdvancedUnitTestResultsViewModel : ViewModelBase, IAdvancedUnitTestResultsViewModel
    {
        /// <summary>
        /// backing field for copy command
        /// </summary>
        private ICommand copyCommand;

        /// <summary>
        /// backing field for process result xml
        /// </summary>
        private XmlDocument processResultXml;

        /// <summary>
        /// copy command
        /// </summary>
        public ICommand CopyCommand
        {
            get => copyCommand;
            private set
            {
                // Change notifications are raised only when a different command instance is
                // assigned.
                if (Equals(copyCommand, value)) return;
                OnPropertyChanging(nameof(CopyCommand));
                copyCommand = value;
                OnPropertyChanged(nameof(CopyCommand));
            }
        }

        /// <summary>
        /// xml document containing process results
        /// </summary>
        public XmlDocument ProcessResultXml
        {
            get => processResultXml;
            set
            {
                // Unchanged documents raise no notifications; reference equality applies, so an
                // equal but separate document still counts as a change.
                if (Equals(processResultXml, value)) return;
                OnPropertyChanging(nameof(ProcessResultXml));
                processResultXml = value;
                OnPropertyChanged(nameof(ProcessResultXml));
            }
        }

        /// <summary>
        /// initializes a new instance of the AdvancedUnitTestResultsViewModel class
        /// </summary>
        /// <param name="view">the view this view model is to service</param>
        public AdvancedUnitTestResultsViewModel(IAdvancedUnitTestResultsView view)
            : base(view)
        {
        }

        /// <summary>
        /// configures commands
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // Created in ConfigureCommands after the base setup, so the command exists once the
            // base class has configured commands.
            CopyCommand = new DelegateCommand(() =>
            {
                // With no result document yet, copying does nothing and the clipboard is left as
                // it was.
                if (ProcessResultXml != null)
                    Clipboard.SetDataObject(ProcessResultXml.OuterXml);
            });
        }
    }
}
