namespace Renravel.UI.View.QueryServiceEditor.TagListEditor
{
    using EntityEditor;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the query service tag list editor
    /// </summary>
    public interface IQueryServiceTagListEditorViewModel : ITagListEditorViewModel<IQueryServiceDefinition>
    {

    }
}
