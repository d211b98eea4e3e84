using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the OptionsEditorViewModel view model.
    /// </summary>
    public interface IOptionsEditorView : IView
    {
    }
}
