namespace Renravel.UI.View.EntityEditor
{
    using MiriRa.Entity;
    using Renravel.UI.Common.UserControls.EntityEditorComponent;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="EntityBehaviorListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IEntityBehaviorListEditorViewModel : IBehaviorListEditorViewModel<IEntityDefinition>
    {

    }
}
