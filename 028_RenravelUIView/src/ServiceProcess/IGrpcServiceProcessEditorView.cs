using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// The view of the GrpcServiceProcessEditorViewModel view model.
    /// </summary>
    public interface IGrpcServiceProcessEditorView : IView
    {
    }
}
