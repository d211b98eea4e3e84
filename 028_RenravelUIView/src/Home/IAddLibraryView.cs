using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
    /// <summary>
    /// The view of the AddLibraryViewModel view model.
    /// </summary>
    public interface IAddLibraryView : IView
    {
    }
}
