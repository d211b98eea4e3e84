/*
 * Supplies the gRPC-specific parts of the process list shown for a gRPC service reference.
 * Processes come from the gRPC process definition service, limited to those whose ServiceReference
 * equals the current ModelDefinition and sorted by name. Adding and editing open the gRPC process
 * editor in the primary workspace with library and reference ids, plus the process id when
 * editing. Deleting goes through a refactoring modal that runs a remove-process task and then
 * updates the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Renravel.Infrastructure;
using Renravel.Common;
using MiriRa.WebService;
using MiriRa.Common;
using Renravel.Infrastructure.Composition;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.View.ServiceProcess;
using MiriRa.Refactoring;
using Renravel.UI.Common.UserControls.Refactoring;
using Renravel.UI.View.Refactoring;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class GrpcServiceProcessListEditorViewModel : ServiceReferenceProcessListEditorViewModel<IGrpcServiceReferenceDefinition, IGrpcServiceProcessDefinition>, IGrpcServiceProcessListEditorViewModel
    {
        #region Construction

        public GrpcServiceProcessListEditorViewModel(IServiceReferenceProcessListEditorView view)
            : base(view)
        { }

        /// <summary>
        /// Returns the timestamp of the last change to the grpc process definitions
        /// </summary>
        protected override long DetermineLastProcessUpdateTimestamp()
        {
            // Reads the timestamp directly from the shared gRPC process definition service instead
            // of keeping one in this view model.
            return GrpcServiceProcessDefinitionService.Current.LastUpdateTimestamp;
        }

        protected override IList<IGrpcServiceProcessDefinition> RetrieveServiceProcesses()
        {
            // object.Equals also copes with a null ServiceReference. For example, processes "b"
            // and "a" on this reference and "c" on another give ["a", "b"]; ToList makes a fixed
            // snapshot.
            return GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(this.OperatingContext)
                .Where(o => object.Equals(o.ServiceReference, this.ModelDefinition))
                .OrderBy(o => o.Name)
                .ToList();
        }

        protected override void ExecuteAddBehaviorCommand()
        {
            // Without a process id in the parameters, the editor is opened to create a new process
            // under this reference.
            NavigationService.Current.NavigateTo<GrpcServiceProcessEditorNavigationParameters, IGrpcServiceProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                new GrpcServiceProcessEditorNavigationParameters(this.ModelDefinition.LibraryDefinition.Id, this.ModelDefinition.Id)
            );
        }

        protected override void PerformDeleteServiceBehavior(IGrpcServiceProcessDefinition serviceProcessDefinition)
        {
            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow,
            viewModel =>
            {
                // The task is created once per navigation. Each call to RefreshTargetsAction wraps
                // that same task in a new request with the current OperatingContext.
                RemoveServiceProcessRefactoringTask removeServiceTask = new RemoveServiceProcessRefactoringTask(serviceProcessDefinition);

                viewModel.RefreshTargetsAction = () =>
                {
                    return new ObservableCollection<IRefactoringRequest> { new RefactoringRequest(removeServiceTask, this.OperatingContext) };
                };

                // The identifier passed in is not used; after refactoring, the behavior list is
                // simply rebuilt.
                viewModel.PostRefactoringAction = identifier =>
                {                   
                    this.UpdateBehaviors();
                };

                viewModel.RefactoringSource = serviceProcessDefinition;
            });
        }
        protected override void ExecuteEditBehaviorCommand(IServiceProcessDefinition serviceProcessDefinition)
        {
            // A direct cast, so passing a non-gRPC process definition throws InvalidCastException.
            var grpcServiceProcess = (IGrpcServiceProcessDefinition)serviceProcessDefinition;
                       
            // The ids are read from the process itself rather than from ModelDefinition.
            NavigationService.Current.NavigateTo<GrpcServiceProcessEditorNavigationParameters, IGrpcServiceProcessEditorViewModel>(RegionNames.PrimaryWorkSpace,
                    new GrpcServiceProcessEditorNavigationParameters(grpcServiceProcess.LibraryDefinition.Id, grpcServiceProcess.ServiceReference.Id, grpcServiceProcess.Id));            
        }

        #endregion
    }
}
