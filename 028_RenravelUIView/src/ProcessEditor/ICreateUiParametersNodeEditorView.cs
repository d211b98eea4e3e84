using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the CreateUiParametersNodeEditorViewModel view model.
    /// </summary>
    public interface ICreateUiParametersNodeEditorView : IView
    {
    }
}
