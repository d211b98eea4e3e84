using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor.ReferenceDetailEditor
{
    /// <summary>
    /// The view of the ExternalReferenceDetailEditorViewModel view model.
    /// </summary>
    public interface IExternalReferenceDetailEditorView : IView
    {
    }
}
