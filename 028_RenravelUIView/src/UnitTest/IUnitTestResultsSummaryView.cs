using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.UnitTest
{
    /// <summary>
    /// The view of the UnitTestResultsSummaryViewModel view model.
    /// </summary>
    public interface IUnitTestResultsSummaryView : IView
    {
    }
}
