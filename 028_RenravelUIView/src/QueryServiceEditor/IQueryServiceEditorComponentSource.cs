using MiriRa.QueryService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.QueryServiceEditor
{
    /// <summary>
    /// The query service editor as the source of its component editors.
    /// </summary>
    public interface IQueryServiceEditorComponentSource : IModelEditorComponentSource<IQueryServiceDefinition>
    {
    }
}
