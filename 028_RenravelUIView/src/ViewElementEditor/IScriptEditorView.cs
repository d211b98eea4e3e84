using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the ScriptEditorViewModel view model.
    /// </summary>
    public interface IScriptEditorView : IView
    {
    }
}
