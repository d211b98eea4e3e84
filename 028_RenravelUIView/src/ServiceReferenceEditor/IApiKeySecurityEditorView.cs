using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The view of the ApiKeySecurityEditorViewModel view model.
    /// </summary>
    public interface IApiKeySecurityEditorView : IView
    {
    }

    /// <summary>
    /// The view of the BasicSecurityEditorViewModel view model.
    /// </summary>
    public interface IBasicSecurityEditorView : IView
    {
    }
}
