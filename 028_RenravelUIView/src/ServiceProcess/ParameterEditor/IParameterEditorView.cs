using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess.ParameterEditor
{
    /// <summary>
    /// The view of the ParameterEditorViewModel view model.
    /// </summary>
    public interface IParameterEditorView : IView
    {
    }
}
