using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the IconEditorViewModel view model.
    /// </summary>
    public interface IIconEditorView : IView
    {
    }
}
