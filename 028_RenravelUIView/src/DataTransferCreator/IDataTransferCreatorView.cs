using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DataTransferCreator
{
    /// <summary>
    /// The view of the DataTransferCreatorViewModel view model.
    /// </summary>
    public interface IDataTransferCreatorView : IView
    {
    }
}
