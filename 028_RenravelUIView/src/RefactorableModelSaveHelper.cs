/*
 * Runs a model save behind a refactoring check. Each public Save overload picks the request
 * builder for its kind of definition, passes it to the private generic Save, and logs any
 * exception with a kind-specific message before rethrowing it. The generic Save asks the builder
 * for refactoring requests, using the stored operating context. If there are any, it opens the
 * apply-refactoring view model in a modal region and hands it the requests, a refresh callback and
 * the caller's save action. If there are none, it calls the save action at once with a null
 * identifier.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls.Refactoring;
using Renravel.UI.View.Refactoring;
using Renravel.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;

namespace Renravel.UI.View
{
    public class RefactorableModelSaveHelper
    {
        /// <summary>
        /// Set once in the constructor and passed to every builder call, including the refresh
        /// callback that runs later from the modal view model.
        /// </summary>
        private readonly IOperatingContext _operatingContext;

        public RefactorableModelSaveHelper(IOperatingContext operatingContext)
        {
            _operatingContext = operatingContext;
        }

        /// <summary>
        /// Every overload follows the same pattern. The catch covers only the synchronous call, and
        /// the bare throw rethrows the same exception with its original stack trace, so callers
        /// still see the failure after it is logged.
        /// </summary>
        public void Save(IEntityDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                // The definition's static type picks the builder here; the generic Save ties the
                // builder and the definition to one type parameter, so a builder of the wrong kind
                // would not compile.
                Save(saveAction, new EntityDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of entity [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IViewDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ViewDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of view [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IViewElementPackDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ViewElementPackDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of view element pack [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IProcessDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ProcessDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of process [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(ISoapServiceProcessDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ServiceProcessDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of service process [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// The SOAP, gRPC and REST service process overloads all pass a
        /// ServiceProcessDefinitionRefactoringRequestBuilder; only their log messages differ.
        /// </summary>
        public void Save(IGrpcServiceProcessDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ServiceProcessDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of gRPC service process [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IRestServiceProcessDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ServiceProcessDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of rest service process [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IExternalProcessDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new ExternalProcessDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of external process [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IQueryServiceDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new QueryServiceDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of query service [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IDataTransferDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new DataTransferDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of data transfer [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(IRestServiceReferenceDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new RestServiceReferenceDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of rest service reference [{0}]", modelDefinition);
                throw;
            }
        }

        public void Save(ISoapServiceReferenceDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                // SOAP references use ServiceReferenceDefinitionRefactoringRequestBuilder, while
                // REST and gRPC references each get their own builder type.
                Save(saveAction, new ServiceReferenceDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of soap service reference [{0}]", modelDefinition);
                throw;
            }
        }
        
        public void Save(IGrpcServiceReferenceDefinition modelDefinition, Action<Identifier> saveAction)
        {
            try
            {
                Save(saveAction, new GrpcServiceReferenceDefinitionRefactoringRequestBuilder(), modelDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving of gRPC service reference [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// The constraint to IModelDefinition and the shared type parameter let one body serve
        /// every definition kind. Whether a dialog appears depends only on whether the builder
        /// returns any requests.
        /// </summary>
        private void Save<TModelDefinition>(Action<Identifier> saveAction,
                                            RefactoringRequestBuilder<TModelDefinition> refactoringRequestBuilder,
                                            TModelDefinition modelDefinition)
            where TModelDefinition : IModelDefinition
        {
            // The requests are built once, before navigation, so an empty result skips the modal
            // entirely.
            var refactoringRequests = refactoringRequestBuilder.CreateRefactoringRequests(modelDefinition, _operatingContext);

            if (refactoringRequests.IsNotEmpty())
            {
                // The configuration lambda fills the view model for this save. In this branch Save
                // returns without calling the save action itself; the action is only handed on.
                NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
                {
                    viewModel.RefactoringRequests = refactoringRequests;
                    // The refresh callback reruns the same builder with the same definition and
                    // context, so the view model can get a fresh request list without knowing the
                    // definition's kind. If it runs after Save has returned, its exceptions are
                    // outside these try blocks and are not logged here.
                    viewModel.RefreshTargetsAction = () => refactoringRequestBuilder.CreateRefactoringRequests(modelDefinition, _operatingContext);
                    viewModel.PostRefactoringAction = saveAction;
                    viewModel.RefactoringSource = modelDefinition;
                });
            }
            else
            {
                // With no refactoring needed, the save action is called with null, so every save
                // action passed in must accept a null identifier.
                saveAction(null);
            }
        }
    }
}
