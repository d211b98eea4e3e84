using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewElementPackEditor
{
    /// <summary>
    /// The element pack editor as the source of its component editors.
    /// </summary>
    public interface IViewElementContainerEditorComponentSource : IModelEditorComponentSource<IViewElementContainerDefinition>
    {
    }
}
