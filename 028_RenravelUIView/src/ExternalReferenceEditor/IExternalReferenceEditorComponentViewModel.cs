using MiriRa.ExternalService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ExternalReferenceEditor
{
    /// <summary>
    /// A component editor of the external reference editor.
    /// </summary>
    public interface IExternalReferenceEditorComponentViewModel : IModelEditorComponentViewModel<IExternalReferenceDefinition>
    {
    }
}
