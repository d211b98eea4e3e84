using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// The view of the ListViewElementPropertiesEditorViewModel view model.
    /// </summary>
    public interface IListViewElementPropertiesEditorView : IView
    {
    }
}
