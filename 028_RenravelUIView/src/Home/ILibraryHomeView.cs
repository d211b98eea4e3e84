using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
    /// <summary>
    /// The view of the LibraryHomeViewModel view model.
    /// </summary>
    public interface ILibraryHomeView : IView
    {
    }
}
