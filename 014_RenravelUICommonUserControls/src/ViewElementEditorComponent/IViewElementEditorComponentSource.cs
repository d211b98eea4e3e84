using MiriRa.View;

namespace Renravel.UI.Common.UserControls.ViewElementEditorComponent
{
    /// <summary>
    /// The editor a viewelement editor component edits for.
    /// </summary>
    public interface IViewElementEditorComponentSource : IModelEditorComponentSource<IViewElementDefinition>
    {
    }
}
