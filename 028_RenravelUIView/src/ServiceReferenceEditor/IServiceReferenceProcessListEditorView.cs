using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The view of the ServiceReferenceProcessListEditorViewModel view model.
    /// </summary>
    public interface IServiceReferenceProcessListEditorView : IView
    {
    }
}
