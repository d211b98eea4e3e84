using MiriRa.ExternalService;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.ExternalReferenceEditor.TagListEditor
{
    /// <summary>
    ///     Implementation of the <see cref="ExternalReferenceTagListEditorViewModel" />.
    /// </summary>
    /// <seealso cref="UI.View.EntityEditor.TagListEditorViewModel{IExternalReferenceDefinition}" />
    /// <seealso cref="IExternalReferenceTagListEditorViewModel" />
    public class ExternalReferenceTagListEditorViewModel : TagListEditorViewModel<IExternalReferenceDefinition>
        , IExternalReferenceTagListEditorViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalReferenceTagListEditorViewModel" /> class.
        /// </summary>
        /// <param name="view">The view.</param>
        public ExternalReferenceTagListEditorViewModel(ITagListEditorView view) : base(view)
        {
        }
    }
}
