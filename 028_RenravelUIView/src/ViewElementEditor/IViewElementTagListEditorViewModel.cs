namespace Renravel.UI.View.ViewElementEditor
{
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ViewElementTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IViewElementTagListEditorViewModel : ITagListEditorViewModel<IViewElementDefinition>
    {

    }
}
