using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The view of the SecurityListEditorViewModel view model.
    /// </summary>
    public interface ISecurityListEditorView : IView
    {
    }
}
