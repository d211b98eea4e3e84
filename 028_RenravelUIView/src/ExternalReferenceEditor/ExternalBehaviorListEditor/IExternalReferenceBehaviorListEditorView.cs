using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor.ExternalBehaviorListEditor
{
    /// <summary>
    /// The view of the ExternalReferenceBehaviorListEditorViewModel view model.
    /// </summary>
    public interface IExternalReferenceBehaviorListEditorView : IView
    {
    }
}
