using MiriRa.Entity;

namespace Renravel.UI.Common.UserControls.EntityEditorComponent
{
    /// <summary>
    /// The editor a entity editor component edits for.
    /// </summary>
    public interface IEntityEditorComponentSource : IModelEditorComponentSource<IEntityDefinition>
    {
    }
}
