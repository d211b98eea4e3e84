namespace Renravel.UI.View.ViewElementEditor
{
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the view element tag list editor
    /// </summary>
    public interface IViewElementTagListEditorViewModel : ITagListEditorViewModel<IViewElementDefinition>
    {

    }
}
