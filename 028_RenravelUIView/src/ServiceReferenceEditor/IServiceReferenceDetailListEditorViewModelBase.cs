using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The part of IServiceReferenceDetailListEditorViewModel&lt;TModelDefinition&gt; that doesn't depend on the kind of service reference; the view binds to it.
    /// </summary>
    public interface IServiceReferenceDetailListEditorViewModelBase : IViewModel
    {
    }
}
