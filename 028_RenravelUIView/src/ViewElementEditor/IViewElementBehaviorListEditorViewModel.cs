namespace Renravel.UI.View.ViewElementEditor
{
    using MiriRa.View;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ViewElementBehaviorListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IViewElementBehaviorListEditorViewModel : IBehaviorListEditorViewModel<IViewElementDefinition>
    {

    }
}
