using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The view of the ServiceReferenceDetailEditorViewModel view model.
    /// </summary>
    public interface IServiceReferenceDetailEditorView : IView
    {
    }
}
