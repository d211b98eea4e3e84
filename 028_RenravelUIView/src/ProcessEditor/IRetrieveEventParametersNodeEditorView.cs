using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RetrieveEventParametersNodeEditorViewModel view model.
    /// </summary>
    public interface IRetrieveEventParametersNodeEditorView : IView
    {
    }
}
