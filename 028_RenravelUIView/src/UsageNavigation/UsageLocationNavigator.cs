/*
 * Opens the editor that belongs to a usage location found by refactoring, one Visit overload per
 * location type. Process and view-container locations go through
 * NavigationService.Current.NavigateTo into the PrimaryWorkSpace region with typed navigation
 * parameters, and some pass a delegate that gets the view model and stores an action pointing at
 * the exact node. The other locations go through ModelNavigationService.Current.Navigate with a
 * model definition and the current project context. A few overloads look the model up again by Id
 * and skip navigation when nothing is found. The class keeps no fields and reads static Current
 * instances on every call.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace UsageNavigation
{
    /// <summary>
    /// Implements the usage-location visitor. Each overload holds all the handling for its location
    /// type. With no instance state, one navigator can handle any number of visits, and the result
    /// depends only on the location passed in and on the static services at call time.
    /// </summary>
    class UsageLocationNavigator : MiriRa.Refactoring.IUsageLocationVisitor
    {
        /// <summary>
        /// NoInlining stops the JIT from inlining this method. The same attribute is on every
        /// overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ProcessNodeUsageLocation o)
        {
            // The local is what the delegate below captures. Location is read when the stored
            // action runs, not when navigation starts.
            MiriRa.Refactoring.ProcessNodeUsageLocation location = o;
            // A direct cast throws InvalidCastException if ModelDefinition is not an
            // IProcessDefinition. It does not skip quietly the way the `as` checks further down
            // do.
            MiriRa.Process.IProcessDefinition processDefinition = (MiriRa.Process.IProcessDefinition)location.ModelDefinition;
            // The process editor is keyed by the owner's Id plus the process's own Id. The
            // delegate gets the resolved view model and only stores
            // AdditionalInitializationAction. It does not call it, so when the node edit request
            // fires is up to the view model.
            Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ProcessEditor.ProcessEditorNavigationParameters, Renravel.UI.View.ProcessEditor.IProcessEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ProcessEditor.ProcessEditorNavigationParameters(processDefinition.Owner.Id, processDefinition.Id), delegate (Renravel.UI.View.ProcessEditor.IProcessEditorViewModel viewModel) {
                // The lambda captures both viewModel and location. When it runs it asks that same
                // view model to open the node at location.Location for editing.
                viewModel.AdditionalInitializationAction = () => viewModel.ExternalNodeEditRequest(location.Location);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ProcessDefinitionUsageLocation o)
        {
            // Same direct cast as the node case. A model that is not a process definition throws
            // here.
            MiriRa.Process.IProcessDefinition processDefinition = (MiriRa.Process.IProcessDefinition)o.ModelDefinition;
            // Uses the same owner-Id and process-Id pair as the node overload. No delegate is
            // passed, so the editor opens without focusing any node.
            var parameters = new Renravel.UI.View.ProcessEditor.ProcessEditorNavigationParameters(processDefinition.Owner.Id, processDefinition.Id);
            Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ProcessEditor.ProcessEditorNavigationParameters, Renravel.UI.View.ProcessEditor.IProcessEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ServiceProcessDefinitionUsageLocation o)
        {
            // The definition is passed on without a cast or null check, so any model type reaches
            // the general navigation service.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ExternalReferenceUsageLocation o)
        {
            // Same route as the service process overload: hand the model definition straight to
            // ModelNavigationService.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ServiceReferenceUsageLocation o)
        {
            // Same general route as the overloads above, with no cast or lookup.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ExternalProcessDefinitionUsageLocation o)
        {
            // The cast throws if the model is not an IExternalProcessDefinition. On success the
            // typed value still goes through the general Navigate call.
            MiriRa.ExternalService.IExternalProcessDefinition processDefinition = (MiriRa.ExternalService.IExternalProcessDefinition)o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(processDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.QueryServiceUsageLocation o)
        {
            // The cast to IQueryServiceDefinition throws on any other model type before
            // navigation.
            MiriRa.QueryService.IQueryServiceDefinition serviceDefinition = (MiriRa.QueryService.IQueryServiceDefinition)o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(serviceDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ViewElementNodeUsageLocation o)
        {
            // The local is captured by the PostLoadViewAction lambdas in both branches below.
            MiriRa.Refactoring.ViewElementNodeUsageLocation location = o;
            // A direct cast, so a model that is not a view element container throws here.
            MiriRa.View.IViewElementContainerDefinition viewDefinition = (MiriRa.View.IViewElementContainerDefinition)location.ModelDefinition;
            // Only View and ViewElementPack open an editor. Any other ModelType falls through both
            // branches and the visit does nothing.
            if (viewDefinition.ModelType == Renravel.Common.ModelType.View)
            {
                // The view editor is keyed by library Id and view Id. The delegate only stores
                // PostLoadViewAction, so node selection waits until the view model runs that
                // action.
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters, Renravel.UI.View.ViewEditor.IViewEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters(viewDefinition.LibraryDefinition.Id, viewDefinition.Id), delegate (Renravel.UI.View.ViewEditor.IViewEditorViewModel viewModel) {
                    // Casting to ViewElementContainerEditorViewModelBase lets the shared
                    // SelectNode be used. It throws when the action runs if the view model does
                    // not derive from that base.
                    viewModel.PostLoadViewAction = () => ((Renravel.UI.View.ViewEditorCommon.ViewElementContainerEditorViewModelBase)viewModel).SelectNode(location.Location);
                });
            }
            else if (viewDefinition.ModelType == Renravel.Common.ModelType.ViewElementPack)
            {
                // The pack editor takes the same ViewEditorNavigationParameters type. Only the
                // view-model interface differs from the View branch.
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters, Renravel.UI.View.ViewElementPackEditor.IViewElementPackEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters(viewDefinition.LibraryDefinition.Id, viewDefinition.Id), delegate (Renravel.UI.View.ViewElementPackEditor.IViewElementPackEditorViewModel viewModel) {
                    // Same deferred node selection as the View branch, with the same base-class
                    // cast.
                    viewModel.PostLoadViewAction = () => ((Renravel.UI.View.ViewEditorCommon.ViewElementContainerEditorViewModelBase)viewModel).SelectNode(location.Location);
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ViewElementPackNodeUsageLocation o)
        {
            // Captured by the lambdas below. This handling mirrors the view element node overload
            // line for line.
            MiriRa.Refactoring.ViewElementPackNodeUsageLocation location = o;
            // Throws if the model is not a view element container. No null check follows.
            MiriRa.View.IViewElementContainerDefinition viewDefinition = (MiriRa.View.IViewElementContainerDefinition)location.ModelDefinition;
            // Other model types navigate nowhere, as in the node overload above.
            if (viewDefinition.ModelType == Renravel.Common.ModelType.View)
            {
                // Opens the view editor and defers selection of location.Location to
                // PostLoadViewAction.
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters, Renravel.UI.View.ViewEditor.IViewEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters(viewDefinition.LibraryDefinition.Id, viewDefinition.Id), delegate (Renravel.UI.View.ViewEditor.IViewEditorViewModel viewModel) {
                    viewModel.PostLoadViewAction = () => ((Renravel.UI.View.ViewEditorCommon.ViewElementContainerEditorViewModelBase)viewModel).SelectNode(location.Location);
                });
            }
            else if (viewDefinition.ModelType == Renravel.Common.ModelType.ViewElementPack)
            {
                // Opens the pack editor with the same deferred selection.
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters, Renravel.UI.View.ViewElementPackEditor.IViewElementPackEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters(viewDefinition.LibraryDefinition.Id, viewDefinition.Id), delegate (Renravel.UI.View.ViewElementPackEditor.IViewElementPackEditorViewModel viewModel) {
                    viewModel.PostLoadViewAction = () => ((Renravel.UI.View.ViewEditorCommon.ViewElementContainerEditorViewModelBase)viewModel).SelectNode(location.Location);
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ViewElementContainerUsageLocation o)
        {
            // Opens the container itself with no node to select, so no delegate is passed in
            // either branch.
            MiriRa.View.IViewElementContainerDefinition viewDefinition = (MiriRa.View.IViewElementContainerDefinition)o.ModelDefinition;
            // The ModelType branching matches the node overloads. Types other than View and
            // ViewElementPack are ignored.
            if (viewDefinition.ModelType == Renravel.Common.ModelType.View)
            {
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters, Renravel.UI.View.ViewEditor.IViewEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters(viewDefinition.LibraryDefinition.Id, viewDefinition.Id));
            }
            else if (viewDefinition.ModelType == Renravel.Common.ModelType.ViewElementPack)
            {
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters, Renravel.UI.View.ViewElementPackEditor.IViewElementPackEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.ViewEditorCommon.ViewEditorNavigationParameters(viewDefinition.LibraryDefinition.Id, viewDefinition.Id));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.EntityDefinitionUsageLocation o)
        {
            // `as` yields null for a non-entity model, so a mismatch skips navigation silently
            // instead of throwing.
            MiriRa.Entity.IEntityDefinition entityDefinition = o.ModelDefinition as MiriRa.Entity.IEntityDefinition;
            if (entityDefinition != null)
                Renravel.UI.ModelNavigationService.Current.Navigate(entityDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.DataTransferDefinitionUsageLocation o)
        {
            // Same tolerant `as` check as the entity overload.
            MiriRa.DataTransfer.IDataTransferDefinition dataTransferDefinition = o.ModelDefinition as MiriRa.DataTransfer.IDataTransferDefinition;
            if (dataTransferDefinition != null)
                Renravel.UI.ModelNavigationService.Current.Navigate(dataTransferDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.PropertyUsageLocation o)
        {
            // Fetches the model again by Id rather than using o.ModelDefinition directly. If the
            // lookup returns null, nothing opens.
            MiriRa.Common.IModelDefinition entityDefinition = MiriRa.Common.ModelDefinitionServicesUtil.FindModelById(o.ModelDefinition.Id);
            if (entityDefinition != null)
                Renravel.UI.ModelNavigationService.Current.Navigate(entityDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ServiceSecurityUsageLocation o)
        {
            // Re-resolves by Id the same way. Navigation runs only when the lookup succeeds.
            MiriRa.Common.IModelDefinition ownerDefinition = MiriRa.Common.ModelDefinitionServicesUtil.FindModelById(o.ModelDefinition.Id);
            if (ownerDefinition != null)
                Renravel.UI.ModelNavigationService.Current.Navigate(ownerDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ServiceAddressUsageLocation o)
        {
            // The target is the owner of the resource, found by the owner's Id. For example, a
            // resource owned by model X opens X's editor, not the resource.
            MiriRa.Common.IModelDefinition ownerDefinition = MiriRa.Common.ModelDefinitionServicesUtil.FindModelById(o.ModelDefinitionResource.Owner.Id);
            if (ownerDefinition != null)
                Renravel.UI.ModelNavigationService.Current.Navigate(ownerDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ExternalReferenceResourceUsageLocation o)
        {
            // Same owner lookup as the service address overload. A null result means no
            // navigation.
            MiriRa.Common.IModelDefinition ownerDefinition = MiriRa.Common.ModelDefinitionServicesUtil.FindModelById(o.ModelDefinitionResource.Owner.Id);
            if (ownerDefinition != null)
                Renravel.UI.ModelNavigationService.Current.Navigate(ownerDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.EventDefinitionUsageLocation o)
        {
            MiriRa.Refactoring.EventDefinitionUsageLocation usageLocation = o;
            // The model definition is not cast, because only its ModelType and Ids are read.
            MiriRa.Common.IModelDefinition entityDefinition = usageLocation.ModelDefinition;
            // Only Entity models open the entity editor. Any other type does nothing.
            if (entityDefinition.ModelType == Renravel.Common.ModelType.Entity)
            {
                // The parameters take the library Id in the constructor and the entity Id through
                // the EntityId initializer.
                Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.EntityEditor.EntityEditorNavigationParameters, Renravel.UI.View.EntityEditor.IEntityEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, new Renravel.UI.View.EntityEditor.EntityEditorNavigationParameters(entityDefinition.LibraryDefinition.Id) { EntityId = entityDefinition.Id });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ProcessParameterUsageLocation o)
        {
            // The process comes from o.Location, not from ModelDefinition as in the other process
            // overloads.
            MiriRa.Process.IProcessDefinition processDefinition = o.Location;
            // Same owner-Id and process-Id key as the other process editor navigations, with no
            // post-load action.
            var parameters = new Renravel.UI.View.ProcessEditor.ProcessEditorNavigationParameters(processDefinition.Owner.Id, processDefinition.Id);
            Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.ProcessEditor.ProcessEditorNavigationParameters, Renravel.UI.View.ProcessEditor.IProcessEditorViewModel>(Renravel.Infrastructure.RegionNames.PrimaryWorkSpace, parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.RestProcessParameterUsageLocation o)
        {
            // Passes the model straight to the general navigation service, like the SOAP and gRPC
            // parameter overloads below.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.ExternalProcessParameterUsageLocation o)
        {
            // Same direct general navigation, with no cast or lookup.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.SoapProcessParameterUsageLocation o)
        {
            // Same pattern: ModelDefinition plus the current project context.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(MiriRa.Refactoring.GrpcProcessParameterUsageLocation o)
        {
            // Same pattern as the other parameter overloads. A null ModelDefinition goes to
            // Navigate unchecked.
            MiriRa.Common.IModelDefinition modelDefinition = o.ModelDefinition;
            Renravel.UI.ModelNavigationService.Current.Navigate(modelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);
        }
    }
}
