using MiriRa.QueryService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.QueryServiceEditor
{
    /// <summary>
    /// A component editor of the query service editor.
    /// </summary>
    public interface IQueryServiceEditorComponentViewModel : IModelEditorComponentViewModel<IQueryServiceDefinition>
    {
    }
}
