using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.UnitTest
{
    /// <summary>
    /// The view of the AdvancedUnitTestResultsViewModel view model.
    /// </summary>
    public interface IAdvancedUnitTestResultsView : IView
    {
    }
}
