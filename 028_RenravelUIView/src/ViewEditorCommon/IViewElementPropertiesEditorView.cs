using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// The view of the ViewElementPropertiesEditorViewModel view model.
    /// </summary>
    public interface IViewElementPropertiesEditorView : IView
    {
    }
}
