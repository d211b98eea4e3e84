/*
 * Declares the contract for the tab that lists a service reference's processes. It is shared by
 * the REST, SOAP and gRPC editors through the definition type parameter, and it exposes an add
 * command plus per-process commands.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa;
    using MiriRa.Common;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.ServiceProcessExplorer;
    using Renravel.Infrastructure;
    using MiriRa.Project;
    using Renravel.Dal.Interface;
    using Prism.Commands;
    using Renravel.Common.Extension;

    /// <summary>
    /// Defines the view model for a service reference's process list editor
    /// </summary>
    public interface IServiceReferenceProcessListEditorViewModel<TModelDefinition> : IModelEditorComponentViewModel<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        /// <summary>
        /// Takes no parameter, unlike the other commands, because it does not act on an existing
        /// process.
        /// </summary>
        DelegateCommand AddBehaviorCommand { get; set; }
        /// <summary>
        /// The remaining commands each receive the service process definition they act on.
        /// </summary>
        DelegateCommand<IServiceProcessDefinition> DeleteCommand { get; set; }
        DelegateCommand<IServiceProcessDefinition> EditBehaviorCommand { get; set; }
        DelegateCommand<IServiceProcessDefinition> ProcessCallGraphCommand { get; set; }
        /// <summary>
        /// Typed as IModelDefinition rather than IServiceProcessDefinition, so the list accepts any
        /// model definition.
        /// </summary>
        ObservableCollection<IModelDefinition> Behaviors { get; set; }
    }
}
