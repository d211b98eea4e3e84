using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EnumerationEntityEditor
{
    /// <summary>
    /// The view of the EnumerationEntryListEditorViewModel view model.
    /// </summary>
    public interface IEnumerationEntryListEditorView : IView
    {
    }
}
