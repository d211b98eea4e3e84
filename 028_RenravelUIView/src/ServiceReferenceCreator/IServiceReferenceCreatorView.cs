using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceCreator
{
    /// <summary>
    /// The view of the ServiceReferenceCreatorViewModel view model.
    /// </summary>
    public interface IServiceReferenceCreatorView : IView
    {
    }
}
