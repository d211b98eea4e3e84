using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
    /// <summary>
    /// The view of the ImplementationHomeViewModel view model.
    /// </summary>
    public interface IImplementationHomeView : IView
    {
    }
}
