using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// The view of the RestProcessSecurityListEditorViewModel view model.
    /// </summary>
    public interface IRestProcessSecurityListEditorView : IView
    {
    }
}
