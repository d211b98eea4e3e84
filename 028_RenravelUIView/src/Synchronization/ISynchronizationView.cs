using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Synchronization
{
    /// <summary>
    /// The view of the SynchronizationViewModel view model.
    /// </summary>
    public interface ISynchronizationView : IView
    {
    }
}
