using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor
{
    /// <summary>
    /// The view of the ExternalReferenceEditorViewModel view model.
    /// </summary>
    public interface IExternalReferenceEditorView : IView
    {
    }
}
