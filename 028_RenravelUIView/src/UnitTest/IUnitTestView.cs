using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.UnitTest
{
    /// <summary>
    /// The view of the UnitTestViewModel view model.
    /// </summary>
    public interface IUnitTestView : IView
    {
    }
}
