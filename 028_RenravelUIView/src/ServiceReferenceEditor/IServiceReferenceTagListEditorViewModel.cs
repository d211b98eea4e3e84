namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.UI.View.EntityEditor;
    using MiriRa.WebService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ServiceReferenceTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IServiceReferenceTagListEditorViewModel<TModelDefinition> : ITagListEditorViewModel<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {

    }
}
