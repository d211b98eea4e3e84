using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ListManagementNodeEditorViewModel view model.
    /// </summary>
    public interface IListManagementNodeEditorView : IView
    {
    }
}
