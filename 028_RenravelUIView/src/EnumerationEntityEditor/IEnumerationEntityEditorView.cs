using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EnumerationEntityEditor
{
    /// <summary>
    /// The view of the EnumerationEntityEditorViewModel view model.
    /// </summary>
    public interface IEnumerationEntityEditorView : IView
    {
    }
}
