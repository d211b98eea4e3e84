using MiriRa.ExternalService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ExternalReferenceEditor
{
    /// <summary>
    /// The external reference editor as the source of its component editors.
    /// </summary>
    public interface IExternalReferenceEditorComponentSource : IModelEditorComponentSource<IExternalReferenceDefinition>
    {
    }
}
