using MiriRa.WebService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// A component editor of a service reference editor.
    /// </summary>
    public interface IServiceReferenceEditorComponentViewModel<TModelDefinition> : IModelEditorComponentViewModel<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {
    }
}
