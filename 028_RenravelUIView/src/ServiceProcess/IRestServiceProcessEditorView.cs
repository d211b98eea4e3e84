using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// The view of the RestServiceProcessEditorViewModel view model.
    /// </summary>
    public interface IRestServiceProcessEditorView : IView
    {
    }
}
