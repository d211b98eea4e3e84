using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewEditor
{
    /// <summary>
    /// The view of the ViewPropertiesEditorViewModel view model.
    /// </summary>
    public interface IViewPropertiesEditorView : IView
    {
    }
}
