namespace Renravel.UI.View.QueryServiceEditor.TagListEditor
{
    using EntityEditor;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="QueryServiceTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IQueryServiceTagListEditorViewModel : ITagListEditorViewModel<IQueryServiceDefinition>
    {

    }
}
