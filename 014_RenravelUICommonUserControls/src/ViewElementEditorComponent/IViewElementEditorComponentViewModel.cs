/*
 * Fixes the model type of the editor component view model to IViewElementDefinition.
 */
using MiriRa.View;

namespace Renravel.UI.Common.UserControls.ViewElementEditorComponent
{
    public interface IViewElementEditorComponentViewModel : IModelEditorComponentViewModel<IViewElementDefinition>
    {
    }
}
