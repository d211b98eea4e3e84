using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the PropertyListEditorViewModel view model.
    /// </summary>
    public interface IPropertyListEditorView : IView
    {
    }
}
