using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ProcessServiceEndpointEditorViewModel view model.
    /// </summary>
    public interface IProcessServiceEndpointEditorView : IView
    {
    }
}
