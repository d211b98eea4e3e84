namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.UI.View.EntityEditor;
    using MiriRa.WebService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for a service reference's tag list editor
    /// </summary>
    public interface IServiceReferenceTagListEditorViewModel<TModelDefinition> : ITagListEditorViewModel<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {

    }
}
