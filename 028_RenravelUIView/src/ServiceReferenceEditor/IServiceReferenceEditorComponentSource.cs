using MiriRa.WebService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// A service reference editor as the source of its component editors.
    /// </summary>
    public interface IServiceReferenceEditorComponentSource<TModelDefinition> : IModelEditorComponentSource<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {
    }
}
