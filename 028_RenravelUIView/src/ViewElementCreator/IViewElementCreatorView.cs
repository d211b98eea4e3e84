using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementCreator
{
    /// <summary>
    /// The view of the ViewElementCreatorViewModel view model.
    /// </summary>
    public interface IViewElementCreatorView : IView
    {
    }
}
