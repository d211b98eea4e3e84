/*
 * View model contract of a model editor component over entity definitions.
 */
using MiriRa.Entity;

namespace Renravel.UI.Common.UserControls.EntityEditorComponent
{
    public interface IEntityEditorComponentViewModel : IModelEditorComponentViewModel<IEntityDefinition>
    {
    }
}
