/*
 * Opens the editor that fits a model definition. Navigate reads the definition's ModelType and
 * hands it to one private helper per type. Each helper builds a navigation-parameters object from
 * the definition's ids and asks NavigationService.Current to show the matching editor view model
 * in the primary workspace region. Data transfer definitions are dispatched a second time, by the
 * type of model they came from. Process definitions are first resolved to their owning entity,
 * which in an implementation project is swapped for its implementation version. The class has no
 * fields, and any exception raised during dispatch is logged with a text form of the model and
 * then rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Enumeration;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.ExternalService;
using MiriRa.WebService;
using Renravel.UI.View.DataTransferEditor;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.EnumerationEntityEditor;
using Renravel.UI.View.ExternalProcessEditor;
using Renravel.UI.View.ExternalReferenceEditor;
using Renravel.UI.View.ProcessEditor;
using Renravel.UI.View.QueryServiceEditor;
using Renravel.UI.View.ServiceProcess;
using Renravel.UI.View.ServiceReferenceEditor;
using Renravel.UI.View.ViewEditor;
using Renravel.UI.View.ViewEditorCommon;
using Renravel.UI.View.ViewElementEditor;
using Renravel.UI.View.ViewElementPackEditor;

namespace Renravel.UI
{
    [Singleton]
    public class ModelNavigationService : IModelNavigationService
    {
        /// <summary>
        /// Resolves the registered IModelNavigationService from ServiceFactory on each access.
        /// Callers get whatever singleton the factory holds, not necessarily a new instance of this
        /// class.
        /// </summary>
        public static IModelNavigationService Current => ServiceFactory.Current.GetSingleton<IModelNavigationService>();

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Navigate(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            // The try spans the whole dispatch, so a failure inside any helper is logged here
            // before it reaches the caller. That includes a null definition, which fails on the
            // ModelType read.
            try
            {
                // Only the fifteen listed model types are handled. Any other ModelType value falls
                // through the switch without a default, so no navigation happens and no error is
                // raised.
                switch (modelDefinition.ModelType)
                {
                    case ModelType.Entity:
                        NavigateToEntityModelDefinition(modelDefinition);
                        break;

                    case ModelType.Process:
                        NavigateToProcessModelDefinition(modelDefinition);
                        break;

                    case ModelType.SoapServiceProcess:
                        NavigateToSoapServiceProcessModelDefinition(modelDefinition);
                        break;

                    case ModelType.RestServiceProcess:
                        NavigateToRestServiceProcessModelDefinition(modelDefinition);
                        break;

                    case ModelType.GrpcServiceProcess:
                        NavigateToGrpcServiceProcessModelDefinition(modelDefinition);
                        break;

                    case ModelType.QueryService:
                        NavigateToQueryServiceModelDefinition(modelDefinition);
                        break;

                    case ModelType.View:
                        NavigateToViewModelDefinition(modelDefinition);
                        break;

                    case ModelType.ViewElementPack:
                        NavigateToViewElementPackModelDefinition(modelDefinition);
                        break;

                    case ModelType.ViewElement:
                        NavigateToViewElementModelDefinition(modelDefinition);
                        break;

                    case ModelType.ExternalReference:
                        NavigateToExternalReferenceModelDefinition(modelDefinition);
                        break;

                    case ModelType.ExternalProcess:
                        NavigateToExternalProcessModelDefinition(modelDefinition);
                        break;

                    case ModelType.DataTransfer:
                        NavigateToDataTransferModelDefinition(modelDefinition);
                        break;

                    case ModelType.SoapServiceReference:
                        NavigateToSoapServiceReferenceModelDefinition(modelDefinition);
                        break;

                    case ModelType.RestServiceReference:
                        NavigateToRestServiceReferenceModelDefinition(modelDefinition);
                        break;

                    case ModelType.GrpcServiceReference:
                        NavigateToGrpcServiceReferenceModelDefinition(modelDefinition);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Convert.ToString gives an empty string for null and otherwise calls the
                // definition's ToString. That call is wrapped in ExceptionLogger.Try before its
                // result goes into the log message.
                var modelRepresentation = ExceptionLogger.Try(() => Convert.ToString(modelDefinition));
                ExceptionLogger.LogException(exception, "navigating to model [{0}]", modelRepresentation);
                // The bare throw rethrows the original exception with its stack trace intact.
                // Logging therefore never hides the failure from the caller.
                throw;
            }
        }

        /// <summary>
        /// NoInlining keeps each helper as its own stack frame, so a logged stack trace shows which
        /// navigation branch was running when it failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToDataTransferModelDefinition(IModelDefinition modelDefinition)
        {
            // The as-cast relies on every definition with ModelType.DataTransfer also implementing
            // IDataTransferDefinition. Otherwise definition is null and the next line throws
            // inside Navigate's try block.
            var definition = modelDefinition as IDataTransferDefinition;
            // A data transfer has one editor per kind of originator. For example, a transfer whose
            // OriginatorModelType is SoapServiceReference opens the SOAP variant. Originator types
            // not listed here open nothing.
            switch (definition.OriginatorModelType)
            {
                case ModelType.ExternalReference:
                    NavigateToExternalReferenceDataTransferEditor(definition);
                    break;

                case ModelType.RestServiceReference:
                    NavigateToRestServiceDataTransferEditor(definition);
                    break;

                case ModelType.SoapServiceReference:
                    NavigateToSoapServiceDataTransferEditor(definition);
                    break;

                case ModelType.GrpcServiceReference:
                    NavigateToGrpcServiceDataTransferEditor(definition);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToExternalReferenceDataTransferEditor(IDataTransferDefinition definition)
        {
            // The parameters carry, in order, the library id, the originator's id and the
            // transfer's own id. Originator is read through IfNotNull rather than dereferenced
            // directly.
            NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IExternalReferenceDataTransferEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new DataTransferEditorNavigationParameters(
                    definition.LibraryDefinition.Id,
                    definition.Originator.IfNotNull(originatorModel => originatorModel.Id), definition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToRestServiceDataTransferEditor(IDataTransferDefinition definition)
        {
            // Same parameter shape as the external reference variant. Only the target view model
            // interface differs, here the REST service reference one.
            NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IRestServiceReferenceDataTransferEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new DataTransferEditorNavigationParameters(
                    definition.LibraryDefinition.Id,
                    definition.Originator.IfNotNull(originatorModel => originatorModel.Id), definition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToSoapServiceDataTransferEditor(IDataTransferDefinition definition)
        {
            // Same parameter shape as the other data transfer helpers, targeting the SOAP service
            // reference data transfer editor.
            NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, ISoapServiceReferenceDataTransferEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new DataTransferEditorNavigationParameters(
                    definition.LibraryDefinition.Id,
                    definition.Originator.IfNotNull(originatorModel => originatorModel.Id), definition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToGrpcServiceDataTransferEditor(IDataTransferDefinition definition)
        {
            // Same parameter shape as the other data transfer helpers, targeting the gRPC service
            // reference data transfer editor.
            NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IGrpcServiceReferenceDataTransferEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new DataTransferEditorNavigationParameters(
                    definition.LibraryDefinition.Id,
                    definition.Originator.IfNotNull(originatorModel => originatorModel.Id), definition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToRestServiceReferenceModelDefinition(IModelDefinition modelDefinition)
        {
            // Service reference editors take just the library id and the reference's own id. The
            // three reference helpers differ only in the view model interface they target.
            NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IRestServiceReferenceEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(
                    modelDefinition.LibraryDefinition.Id, modelDefinition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToSoapServiceReferenceModelDefinition(IModelDefinition modelDefinition)
        {
            // SOAP counterpart of the REST reference helper above, with identical parameters.
            NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, ISoapServiceReferenceEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(
                    modelDefinition.LibraryDefinition.Id, modelDefinition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToGrpcServiceReferenceModelDefinition(IModelDefinition modelDefinition)
        {
            // gRPC counterpart of the REST reference helper above, with identical parameters.
            NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IGrpcServiceReferenceEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(
                    modelDefinition.LibraryDefinition.Id, modelDefinition.Id));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToExternalProcessModelDefinition(IModelDefinition modelDefinition)
        {
            // An external process is opened in the context of the external reference that owns it.
            // Its ExternalReference id goes between the library id and the process id, so the cast
            // and that reference must both be present.
            var definition = modelDefinition as IExternalProcessDefinition;
            NavigationService.Current
                .NavigateTo<ExternalProcessEditorNavigationParameters, IExternalProcessEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new ExternalProcessEditorNavigationParameters(
                        definition.LibraryDefinition.Id, definition.ExternalReference.Id, definition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToExternalReferenceModelDefinition(IModelDefinition modelDefinition)
        {
            // External references open with library id and reference id only, the same two-id
            // shape as the service reference editors.
            NavigationService.Current.NavigateTo<ExternalReferenceEditorNavigationParameters, IExternalReferenceEditorViewModel>(
                RegionNames.PrimaryWorkSpace, new ExternalReferenceEditorNavigationParameters(
                    modelDefinition.LibraryDefinition.Id, modelDefinition.Id));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToQueryServiceModelDefinition(IModelDefinition modelDefinition)
        {
            // Query services use the two-id shape of library id and model id.
            NavigationService.Current
                .NavigateTo<QueryServiceEditorNavigationParameters, IQueryServiceEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new QueryServiceEditorNavigationParameters(
                        modelDefinition.LibraryDefinition.Id, modelDefinition.Id));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToViewElementModelDefinition(IModelDefinition modelDefinition)
        {
            // A single view element uses its own editor and parameter type. Element packs and
            // views share ViewEditorNavigationParameters instead.
            NavigationService.Current
                .NavigateTo<ViewElementEditorNavigationParameters, IViewElementEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new ViewElementEditorNavigationParameters(
                        modelDefinition.LibraryDefinition.Id, modelDefinition.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToViewElementPackModelDefinition(IModelDefinition modelDefinition)
        {
            // Element packs reuse the view editor's parameter type, although the target view model
            // differs.
            var navigationParameters = new ViewEditorNavigationParameters(modelDefinition.LibraryDefinition.Id, modelDefinition.Id);
            // CategoryName is set only when the definition has a category. Without one the
            // property keeps whatever value the constructor gives it.
            if (modelDefinition.Category != null)
            {
                navigationParameters.CategoryName = modelDefinition.Category.TagName;
            }

            NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewElementPackEditorViewModel>(
                RegionNames.PrimaryWorkSpace, navigationParameters);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToViewModelDefinition(IModelDefinition modelDefinition)
        {
            // Built exactly like the element pack parameters. The two methods differ only in the
            // view model interface passed to NavigateTo.
            var navigationParameters = new ViewEditorNavigationParameters(modelDefinition.LibraryDefinition.Id, modelDefinition.Id);
            // The category's TagName, not the category object, is passed on, so the editor
            // receives only a name.
            if (modelDefinition.Category != null)
            {
                navigationParameters.CategoryName = modelDefinition.Category.TagName;
            }

            NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewEditorViewModel>(
                RegionNames.PrimaryWorkSpace, navigationParameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToRestServiceProcessModelDefinition(IModelDefinition modelDefinition)
        {
            // REST service processes read ServiceReference.Id directly, so this branch needs the
            // process to have a service reference.
            var model = modelDefinition as IRestServiceProcessDefinition;
            NavigationService.Current
                .NavigateTo<RestServiceProcessEditorNavigationParameters, IRestServiceProcessEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new RestServiceProcessEditorNavigationParameters(
                        model.LibraryDefinition.Id, model.ServiceReference.Id, model.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToGrpcServiceProcessModelDefinition(IModelDefinition modelDefinition)
        {
            // Same shape as the REST process helper: library id, service reference id, process id.
            var model = modelDefinition as IGrpcServiceProcessDefinition;
            NavigationService.Current
                .NavigateTo<GrpcServiceProcessEditorNavigationParameters, IGrpcServiceProcessEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new GrpcServiceProcessEditorNavigationParameters(
                        model.LibraryDefinition.Id, model.ServiceReference.Id, model.Id));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToSoapServiceProcessModelDefinition(IModelDefinition modelDefinition)
        {
            // Unlike the REST and gRPC helpers, the SOAP helper reads the reference id with the
            // null-conditional operator. A SOAP process with no ServiceReference therefore passes
            // a null reference id instead of throwing.
            var model = modelDefinition as ISoapServiceProcessDefinition;
            var serviceReferenceId = model.ServiceReference?.Id;
            // The library id is read from modelDefinition rather than from the cast model, so this
            // line still works when the cast yields null. The later model.Id read does not.
            NavigationService.Current
                .NavigateTo<SoapServiceProcessEditorNavigationParameters, ISoapServiceProcessEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new SoapServiceProcessEditorNavigationParameters(
                        modelDefinition.LibraryDefinition.Id, serviceReferenceId, model.Id));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NavigateToProcessModelDefinition(IModelDefinition modelDefinition)
        {
            // A process is opened through the entity that owns it, so the owner is read first and
            // may be replaced below.
            var definition = modelDefinition as IProcessDefinition;
            var ownerEntity = definition.Owner;

            // In an implementation project, an entity owner is replaced by its implementation
            // version from the project's ImplementationLibrary. The editor then opens that version
            // rather than the base entity. Owners that are not entities are kept as they are.
            if (ProjectDefinition.Current.ProjectType == Dal.Interface.DataCarrier.Project.ProjectType.Implementation &&
                ownerEntity.ModelType == ModelType.Entity)
            {
                ownerEntity = ImplementationManagementService.Current.GetImplementationVersionOfEntity(
                    ProjectDefinition.Current.ImplementationLibrary, ownerEntity as IEntityDefinition);
            }

            // When the implementation lookup yields no entity, the method returns quietly and
            // nothing is opened, with no log entry because no exception is thrown.
            if (ownerEntity == null)
            {
                return;
            }

            // Signature-provider processes have no editor of their own. They are edited from the
            // owner's entity editor, which opens on the owner's library and id.
            if (definition.IsSignatureProvider)
            {
                var navigationParameters = new EntityEditorNavigationParameters(ownerEntity.LibraryDefinition.Id)
                {
                    EntityId = ownerEntity.Id
                };
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, navigationParameters, viewModel =>
                    {
                        // The template request is not issued in the callback itself. It is stored
                        // as AdditionalInitializationAction and runs when the view model invokes
                        // that action, with the process id captured from the definition.
                        viewModel.AdditionalInitializationAction =
                            () => viewModel.ExternalEditTemplateRequest(definition.Id);
                    });
            }
            else
            {
                // Other processes go to the process editor, keyed by owner id and process id with
                // no library id. With a swapped owner, this is the implementation entity's id.
                NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new ProcessEditorNavigationParameters(
                        ownerEntity.Id, definition.Id));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NavigateToEntityModelDefinition(IModelDefinition modelDefinition)
        {
            // The check is against the concrete EnumerationEntityDefinition class, not an
            // interface. Enumerations get a dedicated editor keyed by EnumerationId, and every
            // other entity definition falls through to the general entity editor.
            if (modelDefinition is EnumerationEntityDefinition)
            {
                var navigationParameters = new EnumerationEntityEditorNavigationParameters(modelDefinition.LibraryDefinition.Id)
                {
                    EnumerationId = modelDefinition.Id
                };
                NavigationService.Current
                    .NavigateTo<EnumerationEntityEditorNavigationParameters, IEnumerationEntityEditorViewModel>(
                        RegionNames.PrimaryWorkSpace, navigationParameters);
            }
            else
            {
                // The general entity editor takes the library id in its constructor and the entity
                // id through the EntityId initializer. That is the same pattern the
                // signature-provider branch of the process helper uses.
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(
                        modelDefinition.LibraryDefinition.Id) { EntityId = modelDefinition.Id });
            }
        }
    }
}
