namespace Renravel.UI.View.ViewElementEditor
{
    using MiriRa.View;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the view element behavior list editor
    /// </summary>
    public interface IViewElementBehaviorListEditorViewModel : IBehaviorListEditorViewModel<IViewElementDefinition>
    {

    }
}
