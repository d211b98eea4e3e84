namespace Renravel.UI.View.ExternalReferenceEditor.TagListEditor
{
    using MiriRa.ExternalService;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the external reference tag list editor
    /// </summary>
    public interface IExternalReferenceTagListEditorViewModel : ITagListEditorViewModel<IExternalReferenceDefinition>
    {

    }
}
