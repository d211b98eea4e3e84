namespace Renravel.UI.View.EntityEditor
{
    using MiriRa.Entity;
    using MiriRa.Project;
    using MiriRa.Taxonomy;
    using Renravel.UI.Common.UserControls.EntityEditorComponent;
    using Prism.Regions;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="EntityTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IEntityTagListEditorViewModel : ITagListEditorViewModel<IEntityDefinition>
    {

    }
}
