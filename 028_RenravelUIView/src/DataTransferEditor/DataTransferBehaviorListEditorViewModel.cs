/*
 * A concrete view model for a behavior list editor over IDataTransferDefinition items that only
 * passes its view to the generic base.
 */
using Renravel.Infrastructure.Composition;
using MiriRa.DataTransfer;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.DataTransferEditor
{
    public class DataTransferBehaviorListEditorViewModel : BehaviorListEditorViewModel<IDataTransferDefinition>, IDataTransferBehaviorListEditorViewModel
    {
        public DataTransferBehaviorListEditorViewModel(IBehaviorListEditorView view)
            : base(view)
        {
        }
    }
}
