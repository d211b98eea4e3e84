using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// The view of the ParameterListEditorViewModel view model.
    /// </summary>
    public interface IParameterListEditorView : IView
    {
    }
}
