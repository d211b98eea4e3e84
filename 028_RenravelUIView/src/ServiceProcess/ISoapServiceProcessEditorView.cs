using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// The view of the SoapServiceProcessEditorViewModel view model.
    /// </summary>
    public interface ISoapServiceProcessEditorView : IView
    {
    }
}
