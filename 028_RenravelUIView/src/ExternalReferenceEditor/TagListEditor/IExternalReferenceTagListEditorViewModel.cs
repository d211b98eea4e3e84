namespace Renravel.UI.View.ExternalReferenceEditor.TagListEditor
{
    using MiriRa.ExternalService;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ExternalReferenceTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IExternalReferenceTagListEditorViewModel : ITagListEditorViewModel<IExternalReferenceDefinition>
    {

    }
}
