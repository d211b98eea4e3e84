namespace Renravel.UI.View.EntityEditor
{
    using MiriRa.Entity;
    using MiriRa.Project;
    using MiriRa.Taxonomy;
    using Renravel.UI.Common.UserControls.EntityEditorComponent;
    using Prism.Regions;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the entity tag list editor
    /// </summary>
    public interface IEntityTagListEditorViewModel : ITagListEditorViewModel<IEntityDefinition>
    {

    }
}
