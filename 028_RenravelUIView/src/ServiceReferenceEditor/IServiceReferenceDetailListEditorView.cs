using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The view of the ServiceReferenceDetailListEditorViewModel view model.
    /// </summary>
    public interface IServiceReferenceDetailListEditorView : IView
    {
    }
}
