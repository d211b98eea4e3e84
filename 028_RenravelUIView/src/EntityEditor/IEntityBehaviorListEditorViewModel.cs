namespace Renravel.UI.View.EntityEditor
{
    using MiriRa.Entity;
    using Renravel.UI.Common.UserControls.EntityEditorComponent;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the entity behavior list editor
    /// </summary>
    public interface IEntityBehaviorListEditorViewModel : IBehaviorListEditorViewModel<IEntityDefinition>
    {

    }
}
