using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DataTransferEditor
{
    /// <summary>
    /// The view of the DataTransferDetailDiagramViewModel view model.
    /// </summary>
    public interface IDataTransferDetailDiagramView : IView
    {
    }
}
