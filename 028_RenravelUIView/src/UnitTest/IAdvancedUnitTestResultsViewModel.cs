/*
 * Declares a view model for detailed unit test results, holding the result as an XmlDocument and
 * exposing a copy command.
 */
using Renravel.Infrastructure.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Xml;

namespace Renravel.UI.View.UnitTest
{
    public interface IAdvancedUnitTestResultsViewModel : 
        IViewModel
    {
        ICommand CopyCommand { get; }
        XmlDocument ProcessResultXml { get; set; }
    }
}
