/*
 * Declares commands shared by service reference process list editors: add a behavior, and delete,
 * edit or show the call graph of a given IServiceProcessDefinition.
 */
using MiriRa.WebService;
using MiriRa.Process;
using Prism.Commands;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IServiceReferenceProcessListEditorViewModelBase
    {
        DelegateCommand AddBehaviorCommand { get; set; }

        DelegateCommand<IServiceProcessDefinition> DeleteCommand { get; set; }

        DelegateCommand<IServiceProcessDefinition> EditBehaviorCommand { get; set; }
        DelegateCommand<IServiceProcessDefinition> ProcessCallGraphCommand { get; set; }
    }
}
