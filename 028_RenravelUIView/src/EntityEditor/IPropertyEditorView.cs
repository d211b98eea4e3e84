using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the PropertyEditorViewModel view model.
    /// </summary>
    public interface IPropertyEditorView : IView
    {
    }
}
