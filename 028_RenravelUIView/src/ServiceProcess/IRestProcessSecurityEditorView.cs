using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcess
{
    /// <summary>
    /// The view of the RestProcessSecurityEditorViewModel view model.
    /// </summary>
    public interface IRestProcessSecurityEditorView : IView
    {
    }
}
