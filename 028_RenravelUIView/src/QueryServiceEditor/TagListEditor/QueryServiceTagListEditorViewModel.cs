namespace Renravel.UI.View.QueryServiceEditor.TagListEditor
{
    using EntityEditor;
    using MiriRa.Entity;
    using MiriRa.QueryService;

    /// <summary>The view model interacting with the <see cref="IQueryServiceTagListEditorView" />.</summary>
    public class QueryServiceTagListEditorViewModel : TagListEditorViewModel<IQueryServiceDefinition>, IQueryServiceTagListEditorViewModel
    {
        /// <summary>Initializes a new instance of the <see cref="QueryServiceTagListEditorViewModel" /> class.</summary>
        /// <param name="view">The view.</param>
        public QueryServiceTagListEditorViewModel(ITagListEditorView view)
            : base(view)
        {
        }
    }
}
