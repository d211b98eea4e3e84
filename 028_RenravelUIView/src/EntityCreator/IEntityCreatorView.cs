using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityCreator
{
    /// <summary>
    /// The view of the EntityCreatorViewModel view model.
    /// </summary>
    public interface IEntityCreatorView : IView
    {
    }
}
