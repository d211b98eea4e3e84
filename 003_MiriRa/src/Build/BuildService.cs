using MiriRa.Debugging;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.Utility;
using MiriRa.View;
using MiriRa.WebService;
using Renravel.LocalAuthorizationService.Api;
using NUglify;
using NUglify.JavaScript;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MiriRa.Build
{
	/// <summary>
	/// The build service for the application.
	/// </summary>        
	[SingletonAttribute]
	public class BuildService : IBuildService
	{
		#region Event Declarations

		/// <summary>
		/// The build error event.
		/// </summary>
		public event EventHandler<BuildServiceErrorEventArgs> BuildError;

		#endregion Event Declarations

		#region Class Variables    

		/// <summary>
		/// The directory extensions.
		/// </summary>
		private IList<string> _directoryExtensions;

		#endregion Class Variables

		#region Static Properties

		/// <summary>
		/// Gets the current.
		/// </summary>
		/// <value>The current.</value>
		public static IBuildService Current
		{
			get
			{
				return ServiceFactory.Current.GetSingleton<IBuildService>();
			}
		}

		#endregion Static Properties

		#region 'Get' Accessors

		/// <summary>
		/// Gets the model code generator service.
		/// </summary>
		/// <value>The model code generator service.</value>
		private IModelCodeGeneratorService ModelCodeGeneratorService
		{
			get
			{
				return ServiceFactory.Current.Create<IModelCodeGeneratorService>();
			}
		}
		#endregion

		#region IBuildService Members

		/// <summary>
		/// Performs the build.
		/// </summary>
		/// <param name="projectBuildPath">The project-specific build path</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <returns>true if the build was successful, false otherwise.</returns>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when a required parameter is out of range.</exception>
		public Boolean Build(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext)
		{
			try
			{
				// With no current project or no options the build reports failure instead of
				// throwing.
				if ((ProjectDefinition.Current == null) || (buildOption == null))
				{
					return false;
				}

				//Assign Library Specific Build Options to those libs in LibraryDefinitionService which has parent libraries but is absent from the buildOption
				foreach (ILibraryDefinition library in LibraryDefinitionService.Current.RetrieveLibraries())
				{
					if (!buildOption.LibraryBuildOptions.ContainsKey(library.Id) && library.ParentLibrary != null)
					{
						// A child library without its own options inherits its parent's entry.
						// This indexer throws when the parent has no entry either, and the lookup
						// order depends on RetrieveLibraries returning parents before children
						// when the parent itself inherits.
						buildOption.LibraryBuildOptions[library.Id] = buildOption.LibraryBuildOptions[library.ParentLibrary.Id];
					}
				}

				return this.OnPerformBuild(projectBuildPath, buildOption, buildContext);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "performing build to path [{0}]", projectBuildPath);
				// The exception is logged and rethrown, so callers still see the original failure.
				throw;
			}
		}

		/// <summary>
		/// Generates the web content.
		/// </summary>
		/// <param name="viewContentRootPath">The view content root path.</param>
		/// <param name="resourcesPath">The resources path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="previewDefinition">The preview definition.</param>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when a parameter is out of range.</exception>
		public void GenerateWebContent(String viewContentRootPath, String resourcesPath, BuildOption buildOption, IBuildContext buildContext, IViewElementContainerDefinition previewDefinition)
		{
			try
			{
				String controllerPath = Path.Combine(viewContentRootPath, "Controllers");
				String contentPath = Path.Combine(viewContentRootPath, "Content");

				FileSystemAccessService.Current.CreateDirectory(controllerPath);
				FileSystemAccessService.Current.CreateDirectory(contentPath);

				IEnumerable<IViewDefinition> viewDefinitions = this.RetrieveElementContainerDefinitions(ModelType.View, buildContext, previewDefinition as IViewDefinition);
				IEnumerable<IViewElementPackDefinition> elementPackDefinitions = this.RetrieveElementContainerDefinitions(ModelType.ViewElementPack, buildContext, previewDefinition as IViewElementPackDefinition);
				Boolean isPreviewBuild = (previewDefinition != null);

				this.WriteWebContent(viewDefinitions, elementPackDefinitions, resourcesPath, isPreviewBuild, buildOption);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "writing web content");
				throw;
			}
		}

		/// <summary>
		/// Generates the web content for the client.
		/// </summary>
		/// <param name="viewContentRootPath">The view content root path.</param>
		/// <param name="resourcesPath">The resources path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="previewDefinition">The preview definition.</param>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when a parameter is out of range.</exception>
		public void GeneratePreviewWebContent(String viewContentRootPath, String resourcesPath, BuildOption buildOption, IBuildContext buildContext, IViewElementContainerDefinition previewDefinition)
		{
			try
			{
				List<IViewDefinition> viewDefinitions = new List<IViewDefinition>();
				if (previewDefinition is IViewDefinition viewDefinition)
				{
					viewDefinitions.Add(viewDefinition);
				}

				List<IViewElementPackDefinition> elementPackDefinitions = new List<IViewElementPackDefinition>();
				if (previewDefinition is IViewElementPackDefinition elementPackDefinition)
				{
					elementPackDefinitions.Add(elementPackDefinition);
				}

				Boolean isPreviewBuild = (previewDefinition != null);

				this.WriteWebContent(viewDefinitions, elementPackDefinitions, resourcesPath, isPreviewBuild, buildOption);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "writing web content");
				throw;
			}
		}

		/// <summary>
		/// Determines the entities in the project that have events attached.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>IEnumerable&lt;IEntityDefinition&gt;.</returns>
		public IEnumerable<IEntityDefinition> DetermineEntitiesHavingEvents(IOperatingContext operatingContext)
		{
			try
			{
				// Entities with events are mapped to their replacements so duplicates collapse in
				// the set.
				HashSet<IEntityDefinition> entityDefinitions = EntityDefinitionService.Current.RetrieveDefinitions(operatingContext).Where((entity) => entity.Events.Any()).Select((entity) => entity.FindReplacementEntity(operatingContext)).ToHashSet();

				List<IProcessDefinition> processDefinitions = ProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).ToList();
				// The process models must be loaded before DeserializedProcessModel is read below.
				processDefinitions.ForEachParallel((processDefinition) => processDefinition.RetrieveProcessModel());
				foreach (RunAsynchronousEventNode eventNode in processDefinitions.SelectMany((processDefinition) => processDefinition.DeserializedProcessModel.Nodes.OfType<RunAsynchronousEventNode>()))
				{
					// Event nodes without a typed source variable, or with a non-entity type, add
					// nothing.
					if ((eventNode.EventSourceVariable != null) && (eventNode.EventSourceVariable.DataType != null))
					{
						IEntityDefinition entityDefinition = eventNode.EventSourceVariable.DataType.ModelDefinition as IEntityDefinition;
						if (entityDefinition != null)
						{
							entityDefinitions.Add(entityDefinition.FindReplacementEntity(operatingContext));
						}
					}
				}

				return entityDefinitions;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining event entities");
				throw;
			}
		}

		/// <summary>
		/// Determines the entities in the project that are used as models by endpoint processes.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>IEnumerable&lt;IEntityDefinition&gt;.</returns>
		public IEnumerable<IEntityDefinition> DetermineServiceParameterModels(IOperatingContext operatingContext)
		{
			try
			{
				//Retrieve all web service processes
				HashSet<IWebServiceProcessDefinition> allWebServiceProcesses =
					SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
						.Select(serviceDefinition => (IWebServiceProcessDefinition)serviceDefinition)
						.Union(RestServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
							.Select(serviceDefinition => (IWebServiceProcessDefinition)serviceDefinition))
						.Union(GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
							.Select(serviceDefinition => (IWebServiceProcessDefinition)serviceDefinition))
						.ToHashSet();

				//Determine those which are implemented by backend
				HashSet<IProcessDefinition> serviceEndpointProcessesImplementedByBackend =
					ProcessDefinitionService.Current.FindGrpcServiceEndpoints(operatingContext)
						.Union(ProcessDefinitionService.Current.FindRestServiceEndpoints(operatingContext))
						.ToHashSet();
				
				//Start retrieving service parameter entity models
				HashSet<IEntityDefinition> serviceParameterModels = new HashSet<IEntityDefinition>();

				//1. Which are being directly implemented by front-end
				serviceParameterModels.AddRange(AddServiceParamEntitiesImplementedByFrontend(serviceEndpointProcessesImplementedByBackend, operatingContext));

				//2. Which are used as parameters by the web service processes
				serviceParameterModels.AddRange(AddServiceParamEntitiesUsedByWebServices(allWebServiceProcesses, operatingContext));

				//3. Which are implemented by backend and processes on the front-end
				serviceParameterModels.AddRange(AddServiceParamEntitiesImplementedByBackend(serviceEndpointProcessesImplementedByBackend, operatingContext));

				//Append entities required for token exchange in case web service (implemented only by frontend) is available
				if (serviceParameterModels.Any() || allWebServiceProcesses.Any((serviceEndpointProcess) => serviceEndpointProcess.IsRenravelWebService) || serviceEndpointProcessesImplementedByBackend.Any())
				{
					if (ProjectDefinition.Current.IdentityTokenSetting.Type == IdentityType.Entity)
					{
						IEnumerable<IEntityDefinition> entitiesInTokenLibrary = AddServiceParamEntitiesRequiredForTokenExchange(operatingContext);
						if (entitiesInTokenLibrary != null)
						{
							serviceParameterModels.AddRange(entitiesInTokenLibrary);
						}
					}
					else
					{
						serviceParameterModels.AddRange(AddServiceParamEntitiesRequiredForTokenExchangeWhileReferencingDataTransfer(operatingContext));
					}
				}

				return serviceParameterModels;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining service parameter models");
				throw;
			}
		}

		/// <summary>
		/// Clears the build directory.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="removePreview">Indicates whether to remove the preview path content.</param>
		/// <param name="removeDatabase">Indicates whether to remove the database path content.</param>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		public void ClearBuildDirectory(IProjectDefinition projectDefinition, Boolean removePreview = false, Boolean removeDatabase = false)
		{
			try
			{
				// Directories are purged through the local authorization service instead of
				// directly on the file system.
				using (LocalAuthorizationServiceClient localAuthorizationServiceClient = new LocalAuthorizationServiceClient())
				{
					localAuthorizationServiceClient.LocalBuildManagementService.PurgeDirectoryContents(projectDefinition.GetBuildPath());
					localAuthorizationServiceClient.LocalBuildManagementService.PurgeDirectoryContents(projectDefinition.GetTestPath());

					if (removePreview)
					{
						localAuthorizationServiceClient.LocalBuildManagementService.PurgeDirectoryContents(projectDefinition.GetPreviewBuildPath());
					}

					if (removeDatabase)
					{
						localAuthorizationServiceClient.LocalBuildManagementService.PurgeDirectoryContents(projectDefinition.GetDatabasePath());
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "clearing build directory for project [{0}]", projectDefinition);
				throw;
			}
		}

		/// <summary>
		/// Clears the database directory.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		public void ClearDatabaseDirectory(IProjectDefinition projectDefinition)
		{
			try
			{
				using (LocalAuthorizationServiceClient localAuthorizationServiceClient = new LocalAuthorizationServiceClient())
				{
					localAuthorizationServiceClient.LocalBuildManagementService.PurgeDirectoryContents(projectDefinition.GetDatabasePath());
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "clearing database directory for project [{0}]", projectDefinition);
				throw;
			}
		}

		/// <summary>
		/// Clears the build source content.
		/// </summary>
		/// <param name="buildPath">The build path.</param>
		/// <exception cref="ArgumentNullException">Thrown when a required parameter is null.</exception>
		public void ClearBuildSourceContent(String buildPath)
		{
			try
			{
				String[] fileExtensions = this.RetrieveDirectoryExtensions().ToArray();

				if (FileSystemAccessService.Current.DirectoryExists(buildPath))
				{
					FileSystemAccessService.Current.RemoveFiles(buildPath, fileExtensions, true);
					// Removing the matching files can leave directories empty, and those are
					// pruned afterwards.
					FileSystemAccessService.Current.RemoveEmptyDirectories(buildPath);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "clearing build source content for path [{0}]", buildPath);
				throw;
			}
		}

		/// <summary>
		/// Resets the previous build status.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		public void ResetPreviousBuildStatus(IProjectDefinition projectDefinition)
		{
			try
			{
				// MinValue ticks mark the project as never built, so the next build cannot be
				// judged up to date.
				projectDefinition.LastBuildTimestamp = DateTime.MinValue.Ticks;
				projectDefinition.LastUnitTestCompileTimestamp = DateTime.MinValue.Ticks;
				ProcessDefinitionExecutionService.Current.PerformCleanup();

				Settings.Current.UserSettings.SetBuildCompletedStatus(false);
				Settings.Current.UserSettings.SetLastBuildFolder(null);
				Settings.Current.UserSettings.SetLastProjectBuildTimestamp(DateTime.MinValue.Ticks);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "resetting previous build status for project [{0}]", projectDefinition);
				throw;
			}
		}

		/// <summary>
		/// Calculates the disk space used.
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <returns>The disk space in bytes.</returns>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		public Int64 CalculateDiskSpaceUsed(IProjectDefinition projectDefinition)
		{
			try
			{
				return (FileSystemAccessService.Current.CalculateDirectorySize(projectDefinition.GetBuildPath(), true) +
					FileSystemAccessService.Current.CalculateDirectorySize(projectDefinition.GetTestPath(), true) +
					FileSystemAccessService.Current.CalculateDirectorySize(projectDefinition.GetPreviewBuildPath(), true) +
					FileSystemAccessService.Current.CalculateDirectorySize(projectDefinition.GetDatabasePath(), true));
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "calculating disk space for project [{0}]", projectDefinition);
				throw;
			}
		}

		/// <summary>
		/// Determines if the build directory is populated
		/// </summary>
		/// <param name="projectDefinition">The project definition.</param>
		/// <exception cref="ArgumentNullException">Thrown when a parameter is null.</exception>
		/// <returns>True if the build directory is populated, false otherwise.</returns>
		public Boolean IsBuildDirectoryPopulated(IProjectDefinition projectDefinition)
		{
			try
			{
				Boolean isPopulated = FileSystemAccessService.Current.IsDirectoryNotEmpty(projectDefinition.GetBuildPath());

				// The test folder is checked only when the build folder is empty.
				if (!isPopulated)
				{
					isPopulated = FileSystemAccessService.Current.IsDirectoryNotEmpty(projectDefinition.GetTestPath());
				}

				return isPopulated;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining whether the build directories for [{0}] are populated", projectDefinition);
				throw;
			}
		}

		#endregion IBuildService Members

		#region Event Handlers

		/// <summary>
		/// Called when the build error.
		/// </summary>
		/// <param name="eventArgs">The event arguments.</param>
		protected virtual void OnBuildError(BuildServiceErrorEventArgs eventArgs)
		{
			this.BuildError?.Invoke(this, eventArgs);
		}

		#endregion Event Handlers      

		#region Utility

		/// <summary>
		/// Determines whether to include the specified resource.
		/// </summary>
		/// <param name="resource">The resource.</param>
		/// <param name="buildDebug">Indicates whether [build debug].</param>
		/// <returns><c>true</c> if include, <c>false</c> otherwise.</returns>
		private static Boolean FilterStyleSheets(ThemeResource resource, Boolean buildDebug)
		{
			// A stylesheet is kept only when its minified state is the opposite of the debug flag:
			// debug builds take non-minified sheets, other builds take minified ones.
			return resource.ThemeResourceType == ThemeResourceType.Style && resource.IsMinifiedResource != buildDebug;
		}

		/// <summary>
		/// Add the service parameter entities that are implemented  by eirther processes or explicitly.
		/// </summary>
		/// <param name="serviceEndpointProcesses">The service endpoint processes.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities.</returns>
		private IEnumerable<IEntityDefinition> AddServiceParamEntitiesImplementedByBackend(HashSet<IProcessDefinition> serviceEndpointProcesses, IOperatingContext operatingContext)
		{
			HashSet<IDataTransferDefinition> dependentDataTransfers = new HashSet<IDataTransferDefinition>();
			dependentDataTransfers.AddRange(serviceEndpointProcesses.SelectMany((serviceDefinition) => serviceDefinition.RetrieveInputOutputVariables()
				.Where((variableDefinition) => (variableDefinition.DataType != null) && variableDefinition.DataType.InnerTypeDefinition.IsDataTransfer()).Select((variableDefinition) => variableDefinition.DataType.InnerTypeDefinition.ModelDefinition as IDataTransferDefinition)));

			return GatherServiceEntitiesFromDataTransfers(dependentDataTransfers, operatingContext);
		}

		/// <summary>
		/// Add the service parameter entities that are directly implemented by front-end.
		/// </summary>
		/// <param name="serviceEndpointProcesses">The service endpoint processes.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities.</returns>
		private IEnumerable<IEntityDefinition> AddServiceParamEntitiesImplementedByFrontend(HashSet<IProcessDefinition> serviceEndpointProcesses, IOperatingContext operatingContext)
		{
			HashSet<IEntityDefinition> dependentEntities = new HashSet<IEntityDefinition>();
			dependentEntities.AddRange(serviceEndpointProcesses.SelectMany((serviceEndpointProcess) => serviceEndpointProcess.RetrieveInputOutputVariables()
				.Where((variableDefinition) => (variableDefinition.DataType != null) && variableDefinition.DataType.InnerTypeDefinition.IsEntity()).Select((variableDefinition) => variableDefinition.DataType.InnerTypeDefinition.ModelDefinition as IEntityDefinition)));

			return GatherServiceEntitiesFromEntities(dependentEntities, operatingContext);
		}

		/// <summary>
		/// Add the service parameter entities that are used as parameters by the web service processes.
		/// </summary>
		/// <param name="webServiceProcesses">The endpoints.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities.</returns>
		private IEnumerable<IEntityDefinition> AddServiceParamEntitiesUsedByWebServices(HashSet<IWebServiceProcessDefinition> webServiceProcesses, IOperatingContext operatingContext)
		{
			HashSet<IEntityDefinition> dependentEntities = new HashSet<IEntityDefinition>();
			dependentEntities.AddRange(webServiceProcesses.SelectMany((serviceDefinition) => serviceDefinition.RetrieveInputOutputParameterTypes()
				.Where((inputParameterType) => inputParameterType.InnerTypeDefinition.IsEntity()).Select((variableDefinition) => variableDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition)));

			return GatherServiceEntitiesFromEntities(dependentEntities, operatingContext);
		}

		/// <summary>
		/// Add the service parameter entities wrapepd in data transfers that are needed to support token exchange.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities.</returns>
		private IEnumerable<IEntityDefinition> AddServiceParamEntitiesRequiredForTokenExchangeWhileReferencingDataTransfer(IOperatingContext operatingContext)
		{
			//add the type used for authorization
			ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId).FindReplacementType(operatingContext);

			// The token type is resolved to its replacement before its entity is taken, and the
			// entity's dependencies are traversed like other service parameters.
			HashSet<IEntityDefinition> dependentEntities = new HashSet<IEntityDefinition>() { typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition };
			return GatherServiceEntitiesFromEntities(dependentEntities, operatingContext);
		}

		/// <summary>
		/// Add the service parameter entities from the library that are needed to support token exchange.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities, or null if the token type is not a data transfer.</returns>
		private IEnumerable<IEntityDefinition> AddServiceParamEntitiesRequiredForTokenExchange(IOperatingContext operatingContext)
		{
			ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId).FindReplacementType(operatingContext);
			// A token type that is not a data transfer yields null, which the caller checks.
			if (typeDefinition.InnerTypeDefinition.ModelDefinition is IDataTransferDefinition dataTransferDefinition)
			{
				DataTransferDependencyAnalysisResult analysisResult = DataTransferDefinitionService.Current.EvaluateDataTransferPropertyDependencies(ProjectDefinition.Current.Libraries, operatingContext);

				HashSet<IEntityDefinition> serviceParameterEntities = new HashSet<IEntityDefinition>() { dataTransferDefinition.InnerEntityDefinition };
				serviceParameterEntities.AddRange(analysisResult.DependencyMap[dataTransferDefinition].Select((dependent) => dependent.InnerEntityDefinition));

				return serviceParameterEntities;
			}

			return null;
		}

		/// <summary>
		/// Gathers the service parameter entities corresponding to both the number of levels and types in scope based on the settings.
		/// </summary>
		/// <param name="dependentEntities">The dependent entities.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities.</returns>
		private IEnumerable<IEntityDefinition> GatherServiceEntitiesFromEntities(HashSet<IEntityDefinition> dependentEntities, IOperatingContext operatingContext)
		{
			HashSet<IEntityDefinition> serviceParameterModels = new HashSet<IEntityDefinition>();
			this.TraverseEntities(serviceParameterModels, dependentEntities, operatingContext);

			// Entities are traversed in their stored form and mapped to replacements only at the
			// end, so two stored entities can collapse to one replacement.
			return serviceParameterModels.Select((model) => model.FindReplacementEntity(operatingContext)).ToHashSet();
		}

		/// <summary>
		/// Traverses the entities.
		/// </summary>
		/// <param name="serviceParameterModels">The service parameter models.</param>
		/// <param name="currentEntities">The current entities.</param>
		/// <param name="operatingContext">The operating context.</param>
		private void TraverseEntities(HashSet<IEntityDefinition> serviceParameterModels, HashSet<IEntityDefinition> currentEntities, IOperatingContext operatingContext)
		{
			if (currentEntities.Any())
			{
				// Both dependency analyses are evaluated again on every recursive call; the result
				// does not depend on the current entities.
				EntityDependencyAnalysisResult propertyDependencies = EntityDependencyEvaluationService.Current.EvaluateEntityPropertyDependencies(ProjectDefinition.Current.Libraries, operatingContext);
				EntityDependencyAnalysisResult inheritanceDependencies = EntityDependencyEvaluationService.Current.EvaluateInheritanceDependencies(ProjectDefinition.Current.Libraries, operatingContext);
				foreach (IEntityDefinition currentEntity in currentEntities)
				{
					serviceParameterModels.Add(currentEntity);

					// Entities already gathered are filtered out before recursing, so cycles in
					// property or inheritance dependencies terminate.
					HashSet<IEntityDefinition> dependentEntities = propertyDependencies.DependencyMap[currentEntity].Where((item) => !serviceParameterModels.Contains(item)).ToHashSet();
					if (dependentEntities.Any())
					{
						serviceParameterModels.AddRange(dependentEntities);
						this.TraverseEntities(serviceParameterModels, dependentEntities, operatingContext);
					}

					HashSet<IEntityDefinition> dependentInheritedEntities = inheritanceDependencies.UsageMap[currentEntity].Where((item) => !serviceParameterModels.Contains(item)).ToHashSet();
					if (dependentInheritedEntities.Any())
					{
						serviceParameterModels.AddRange(dependentInheritedEntities);
						this.TraverseEntities(serviceParameterModels, dependentInheritedEntities, operatingContext);
					}
				}
			}
		}

		/// <summary>
		/// Gathers the service parameter entities corresponding to both the number of levels and types in scope based on the settings.
		/// </summary>
		/// <param name="dependentDataTransfers">The dependent data transfers.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The service parameter entities.</returns>
		private IEnumerable<IEntityDefinition> GatherServiceEntitiesFromDataTransfers(HashSet<IDataTransferDefinition> dependentDataTransfers, IOperatingContext operatingContext)
		{
			//Start processing the data transfers for determining the service parameter dependencies
			HashSet<IEntityDefinition> serviceParameterEntities = new HashSet<IEntityDefinition>();
			if (dependentDataTransfers.Any())
			{
				DataTransferDependencyAnalysisResult analysisResult = DataTransferDefinitionService.Current.EvaluateDataTransferPropertyDependencies(ProjectDefinition.Current.Libraries, operatingContext);
				foreach (IDataTransferDefinition currentDataTransfer in dependentDataTransfers)
				{
					// Each data transfer contributes its own inner entity plus the inner entities
					// of everything it depends on, without further entity traversal.
					serviceParameterEntities.Add(currentDataTransfer.InnerEntityDefinition);
					serviceParameterEntities.AddRange(analysisResult.DependencyMap[currentDataTransfer].Select((dependent) => dependent.InnerEntityDefinition));
				}
			}

			return serviceParameterEntities;
		}

		/// <summary>
		/// Generates the model definition code to file.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="buildPath">The build path.</param>
		/// <param name="buildContext">The build context.</param>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		private Boolean GenerateModelDefinitionsToFile(IModelDefinition model, String buildPath, IBuildContext buildContext)
		{
			Guard.Null(model);
			// Guard.State throws when the condition holds, here when the name is empty, and this
			// check sits outside the try so it is not turned into an error event.
			Guard.State(model.Name.IsEmpty(), model.ModelType.ToString() + " name must be specified.");
			ModelGenerationFlag modelGenerationFlag = ModelGenerationFlag.None;

			if (Settings.Current.UserSettings.BuildMode == ProjectBuildMode.Debug)
			{
				modelGenerationFlag |= ModelGenerationFlag.DebugProcess;
			}

			try
			{
				String outputPath = this.DetermineModelFilePath(model, buildPath);

				if (model is IProcessDefinition process)
				{
					// Processes owned by a view, SOAP service, element pack or gRPC service are
					// placed beside their owner; any other process keeps the model path because
					// DetermineProcessFilePath then returns null.
					String processOutputPath = this.DetermineProcessFilePath(process, buildPath, buildContext);
					if (processOutputPath.IsNotEmpty())
					{
						outputPath = processOutputPath;
					}
				}

				this.ModelCodeGeneratorService.GenerateToFile(outputPath, model, buildContext, modelGenerationFlag);

				return true;
			}
			catch (Exception ex)
			{
				// Generation failures are reported through BuildError and returned as false
				// instead of thrown, so the build continues with the remaining definitions.
				BuildServiceErrorEventArgs eventArgs = new BuildServiceErrorEventArgs()
				{
					Message = ex.Message,
					LibraryName = model.LibraryDefinition.Name,
					ModelDefinition = model,
					ThrownException = ex,
				};

				if (model is IProcessDefinition process)
				{
					eventArgs.Owner = process.Owner;
				}

				this.OnBuildError(eventArgs);
				return false;
			}
		}

		/// <summary>
		/// Generates the locale code to file.
		/// </summary>
		/// <param name="locale">The locale.</param>
		/// <param name="buildPath">The build path.</param>
		/// <param name="buildDebug">Indicates whether to build debug version.</param>
		/// <param name="library">The library.</param>
		/// <param name="buildContext">The build context.</param>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		private Boolean GenerateLocaleToFile(String locale, String buildPath, Boolean buildDebug, ILibraryDefinition library, IBuildContext buildContext)
		{
			Guard.Null(locale);
			try
			{
				String outputPath = this.DetermineLocaleFilePath(locale, buildPath, library);

				LocaleCodeGeneratorService.Current.GenerateToFile(outputPath, locale, buildDebug, library, buildContext);

				return true;
			}
			catch (Exception ex)
			{
				BuildServiceErrorEventArgs eventArgs = new BuildServiceErrorEventArgs()
				{
					Message = ex.Message,
					LibraryName = library.Name,
					ThrownException = ex,
				};
				this.OnBuildError(eventArgs);

				return false;
			}
		}

		/// <summary>
		/// Identify the container namespace for the process.
		/// </summary>
		/// <param name="process">The process.</param>
		/// <param name="operatingContext">The operating context.</param>
		private String DetermineProcessContainerNamesapce(IProcessDefinition process, IOperatingContext operatingContext)
		{
			String containerNamespace = process.LibraryDefinition.Name;

			if (process.Owner is IViewElementPackDefinition viewElementPack)
			{
				IViewElementPackDefinition replacementViewElementPack = TranslationModelManagementService.Current.FindReplacementElementPack(viewElementPack, operatingContext);

				//namespace is per element pack
				if (replacementViewElementPack is IExtendedViewElementPackDefinition)
				{
					containerNamespace = replacementViewElementPack.LibraryDefinition.Name;
				}
			}

			return containerNamespace;
		}

		/// <summary>
		/// Generates the web content to file.
		/// </summary>
		/// <param name="modelDefinition">The model definition.</param>
		/// <param name="styleResources">The style resources.</param>
		/// <param name="buildDebug">Indicates whether to build debug version.</param>
		/// <param name="buildPath">The build path.</param>
		/// <param name="buildContext">The build context.</param>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		private Boolean GenerateViewDisplaysToFile(IViewElementContainerDefinition modelDefinition, IEnumerable<ThemeResource> styleResources, Boolean buildDebug, String buildPath, IBuildContext buildContext)
		{
			Guard.Null(modelDefinition);
			Guard.State(modelDefinition.Name.IsEmpty(), "view name must be specified.");
			try
			{
				String outputPath = this.DetermineViewDisplayFilePath(modelDefinition, buildPath);

				ViewDisplayCodeGeneratorService.Current.GenerateToFile(outputPath, modelDefinition, styleResources, buildContext, buildDebug);

				return true;
			}
			catch (Exception ex)
			{
				BuildServiceErrorEventArgs eventArgs = new BuildServiceErrorEventArgs()
				{
					Message = ex.Message,
					LibraryName = modelDefinition.LibraryDefinition.Name,
					ModelDefinition = modelDefinition,
					ThrownException = ex,
				};
				this.OnBuildError(eventArgs);

				return false;
			}
		}

		/// <summary>
		/// Determines the view display file path.
		/// </summary>
		/// <param name="modelDefinition">The model definition.</param>
		/// <param name="buildPath">The build path.</param>
		/// <returns>The view display output file path.</returns>
		private String DetermineViewDisplayFilePath(IViewElementContainerDefinition modelDefinition, String buildPath)
		{
			String containerNamespace = this.DetermineNamespaceSuffix(modelDefinition.Namespace);
			// The file name joins the namespace prefix, name and id, for example "Orders_" +
			// "Main" + "_" + id; the id keeps two definitions with the same name apart.
			String outputFileName = containerNamespace + modelDefinition.Name + "_" + modelDefinition.Id + "." + Settings.Current.ViewDisplayOutputFileExtension;

			return Path.Combine(FileSystemPathService.Current.GetViewDisplayBuildPath(buildPath, modelDefinition.LibraryDefinition.Name), outputFileName);
		}

		/// <summary>
		/// Determines the locale file path.
		/// </summary>
		/// <param name="locale">The locale.</param>
		/// <param name="buildPath">The build path.</param>
		/// <param name="library">The library.</param>
		/// <returns>The locale output file path.</returns>
		private String DetermineLocaleFilePath(String locale, String buildPath, ILibraryDefinition library)
		{
			// Locale file names take the form group_library_locale.extension, one file per
			// supported locale.
			String localeFilename = String.Format("{0}_{1}_{2}.{3}", ProjectDefinition.Current.Group, library.Name, locale, Settings.Current.LocaleOutputFileExtension);

			return Path.Combine(FileSystemPathService.Current.GetModelBuildPath(ModelType.Locale, buildPath, library.Name), localeFilename);
		}

		/// <summary>
		/// Determines the model file path.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="buildPath">The build path.</param>
		/// <returns>The model output file path.</returns>
		private String DetermineModelFilePath(IModelDefinition model, String buildPath)
		{
			String containerNamespace = this.DetermineNamespaceSuffix(model.Namespace);

			String outputFileName = containerNamespace + model.Name + "_" + model.Id + "." + Settings.Current.GetBuildOutputFileExtension(model.ModelType);

			String outputFilePath;
			// Entity read and write models go to the project-wide individual entity folder that is
			// later merged, not to a per-library folder.
			if (model.ModelType == ModelType.EntityReadModel || model.ModelType == ModelType.Entity)
			{
				outputFilePath = FileSystemPathService.Current.GetIndividualEntityBuildPath(ProjectDefinition.Current.Name, buildPath);
			}
			else
			{
				outputFilePath = FileSystemPathService.Current.GetModelBuildPath(model.ModelType, buildPath, model.LibraryDefinition.Name);
			}

			return Path.Combine(outputFilePath, outputFileName);
		}

		/// <summary>
		/// Determines the process file path.
		/// </summary>
		/// <param name="process">The process.</param>
		/// <param name="buildPath">The build path.</param>
		/// <param name="buildContext">The build context.</param>
		/// <returns>The process output file path.</returns>
		private String DetermineProcessFilePath(IProcessDefinition process, String buildPath, IBuildContext buildContext)
		{
			String processPath = null;

			if (process != null)
			{
				ModelType processOwnerModelType = process.Owner.ModelType;

				// Only these four owner types get an owner-specific path; REST service processes
				// and others fall back to the plain model path.
				if (processOwnerModelType.HasAnyMatch(ModelType.View, ModelType.SoapServiceProcess, ModelType.ViewElementPack, ModelType.GrpcServiceProcess))
				{
					String processOutputFileName = this.DetermineNamespaceSuffix(process.Namespace) + process.Name + "_" + process.Id + "." + Settings.Current.GetProcessBuildOutputFileExtension(processOwnerModelType);
					// The build context is passed where an operating context is expected, so
					// element pack replacement is resolved against the current build.
					String containerNamespace = this.DetermineProcessContainerNamesapce(process, buildContext);
					processPath = Path.Combine(FileSystemPathService.Current.GetModelBuildPath(processOwnerModelType, buildPath, containerNamespace), processOutputFileName);
				}
			}

			return processPath;
		}

		/// <summary>
		/// Determines the file name prefix from the last component of the namespace.
		/// </summary>
		/// <param name="namespaceInfo">The namespace information.</param>
		/// <returns>The namespace suffix followed by an underscore, or an empty string.</returns>
		private String DetermineNamespaceSuffix(NamespaceInfo namespaceInfo)
		{
			String namespaceSuffix = String.Empty;

			if ((namespaceInfo != null) && !namespaceInfo.Components.IsNullOrEmpty())
			{
				// Only the last namespace component is used; an empty last component yields no
				// prefix and no underscore.
				namespaceSuffix = namespaceInfo.Components.Last();
				if (!String.IsNullOrEmpty(namespaceSuffix))
				{
					namespaceSuffix += "_";
				}
			}

			return namespaceSuffix;
		}

		/// <summary>
		/// Creates the build folder if it does not exist.
		/// </summary>
		/// <param name="buildFolderPath">The build folder path.</param>
		private void CreateBuildFolder(String buildFolderPath)
		{
			IFileSystemAccessService fileSystemAccessService = FileSystemAccessService.Current;
			if (fileSystemAccessService.DirectoryExists(buildFolderPath))
			{
				// An existing folder is emptied of subdirectories rather than deleted, so the root
				// itself survives; files directly in it are left to RemoveDirectories.
				fileSystemAccessService.RemoveDirectories(buildFolderPath);
			}
			else
			{
				fileSystemAccessService.CreateDirectory(buildFolderPath);
			}
		}

		/// <summary>
		/// Removes the commonserviceentity folders targeted for merging.
		/// </summary>
		/// <param name="buildFolderPath">The build folder path.</param>
		private void RemoveIndividualEntityPath(String buildFolderPath)
		{
			IFileSystemAccessService fileSystemAccessService = FileSystemAccessService.Current;
			if (fileSystemAccessService.DirectoryExists(buildFolderPath))
			{
				fileSystemAccessService.RemoveDirectory(buildFolderPath);
			}
		}

		/// <summary>
		/// Retrieves the directory extensions.
		/// </summary>
		/// <returns>IEnumerable&lt;System.String&gt;.</returns>
		private IEnumerable<String> RetrieveDirectoryExtensions()
		{
			// The extension list is built once and cached; it reads Settings only on first use, so
			// later setting changes are not picked up.
			if (this._directoryExtensions == null)
			{
				this._directoryExtensions = new List<String>();
				IEnumerable<ModelType> allModelTypeIds = System.Enum.GetValues(typeof(ModelType)).Cast<ModelType>();
				// Entity read models are left out of the extensions derived from model types.
				List<ModelType> excludeModelTypeIds = new List<ModelType>() { ModelType.EntityReadModel };
				foreach (ModelType modelTypeId in allModelTypeIds.Except(excludeModelTypeIds))
				{
					if (modelTypeId.IsModelOutputGeneratedOnBuild())
					{
						this._directoryExtensions.Add(String.Format(".{0}", Settings.Current.GetBuildOutputFileExtension(modelTypeId)));
					}
				}

				this._directoryExtensions.Add(String.Format(".{0}", Settings.Current.ViewDisplayOutputFileExtension));
				this._directoryExtensions.Add(String.Format(".{0}", Settings.Current.GetProcessBuildOutputFileExtension(ModelType.View)));
				// C# source and project files are also removed when build sources are cleared.
				this._directoryExtensions.Add(".cs");
				this._directoryExtensions.Add(".csproj");
			}

			return this._directoryExtensions;
		}

		/// <summary>
		/// Retrieves the element container definitions of the model type, with the preview definition in place of its stored version.
		/// </summary>
		/// <typeparam name="T">The element container type.</typeparam>
		/// <param name="modelType">The model type.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="previewDefinition">The preview definition.</param>
		/// <returns>IEnumerable&lt;T&gt;.</returns>
		private IEnumerable<T> RetrieveElementContainerDefinitions<T>(ModelType modelType, IBuildContext buildContext, T previewDefinition)
			where T : class, IViewElementContainerDefinition
		{
			List<T> definitions = new List<T>();
			ModelDefinitionServicesUtil.ForModelType(modelType, (service) => definitions.AddRange(service.RetrieveDefinitions(buildContext).Cast<T>()));

			if (previewDefinition != null)
			{
				// The preview definition replaces the stored definition with the same id, or is
				// appended when it is new and not yet stored.
				Int32 previewIndex = definitions.FindIndex((viewDefinition) => Object.Equals(viewDefinition.Id, previewDefinition.Id));
				if (previewIndex != -1)
				{
					definitions[previewIndex] = previewDefinition;
				}
				else
				{
					definitions.Add(previewDefinition);
				}
			}

			return definitions;
		}

		#endregion Utility

		#region Build Utility

		/// <summary>
		/// Performs the build of all definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		private Boolean OnPerformBuild(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext)
		{
			// A one-element array is used so the parallel lambdas in
			// ProcessProcessBuildDefinitions can clear the flag; a local Boolean cannot be
			// assigned from inside them by reference. Once set to false it never returns to true.
			Boolean[] isSuccessful = new Boolean[] { true };

			//Create the build folders in prepartion for building
			this.CreateBuildFolder(projectBuildPath);

			//Generate/build process and web service process definitions
			this.ProcessProcessBuildDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful);

			//Generate/build entity and query definitions
			this.ProcessEntityBuildDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful);

			//Generate/build all view elements and views
			this.ProcessMainProcessAndElementBuildDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful, null);

			//Generate/build all view element packs
			this.ProcessElementPackBuildDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful, null);

			//Generate/build all locales
			this.ProcessLocaleBuildDefinitions(projectBuildPath, false, buildContext, isSuccessful, null, buildOption);

			//Generate/build all external processes
			this.ProcessExternalProcessDefinitions(projectBuildPath, buildContext, isSuccessful);

			//Generate/build DataTransferDefinitions                        
			this.ProcessDataTransferDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful);

			return isSuccessful[0];
		}

		/// <summary>
		/// Processes the process and web service process build definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		private void ProcessProcessBuildDefinitions(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful)
		{
			List<IProcessDefinition> processDefinitions = ProcessDefinitionService.Current.RetrieveDefinitions(buildContext).ToList();
			// Every process model is deserialized up front in parallel, because the decision-node
			// count on the next line reads DeserializedProcessModel.
			processDefinitions.ForEachParallel((processDefinition) => processDefinition.RetrieveProcessModel());

			//Processes with many decision nodes are built one after another, all others in parallel
			HashSet<IProcessDefinition> complexProcessDefinitions = new HashSet<IProcessDefinition>(processDefinitions.Where((processDefinition) => processDefinition.DeserializedProcessModel.Nodes.OfType<DecisionNode>().Count() > 15));
			processDefinitions.Where((processDefinition) => !complexProcessDefinitions.Contains(processDefinition)).ForEachParallel((currentProcessDefinition) =>
			{
				// Every library of a built definition must have an entry in LibraryBuildOptions,
				// otherwise the dictionary lookup throws; Build fills entries only for child
				// libraries.
				if (buildOption.LibraryBuildOptions[currentProcessDefinition.LibraryDefinition.Id].BuildProcess)
				{
					Boolean successful = this.GenerateModelDefinitionsToFile(currentProcessDefinition, projectBuildPath, buildContext);
					if (!successful)
					{
						// Inside the parallel loop the flag is only ever set to false, never read
						// and combined, so concurrent writers can only agree on the same value.
						isSuccessful[0] = false;
					}
				}
			});

			foreach (IProcessDefinition processDefinition in complexProcessDefinitions)
			{
				if (buildOption.LibraryBuildOptions[processDefinition.LibraryDefinition.Id].BuildProcess)
				{
					Boolean successful = this.GenerateModelDefinitionsToFile(processDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}

			foreach (ISoapServiceProcessDefinition soapServiceDefinition in SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(buildContext))
			{
				if (buildOption.LibraryBuildOptions[soapServiceDefinition.LibraryDefinition.Id].BuildProcess)
				{
					Boolean successful = this.GenerateModelDefinitionsToFile(soapServiceDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}

			foreach (IRestServiceProcessDefinition restServiceDefinition in RestServiceProcessDefinitionService.Current.RetrieveDefinitions(buildContext))
			{
				if (buildOption.LibraryBuildOptions[restServiceDefinition.LibraryDefinition.Id].BuildProcess)
				{
					Boolean successful = this.GenerateModelDefinitionsToFile(restServiceDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}

			foreach (IGrpcServiceProcessDefinition grpcServiceDefinition in GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(buildContext))
			{
				if (buildOption.LibraryBuildOptions[grpcServiceDefinition.LibraryDefinition.Id].BuildProcess)
				{
					Boolean successful = this.GenerateModelDefinitionsToFile(grpcServiceDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}
		}

		/// <summary>
		/// Process the entity and query build definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		private void ProcessEntityBuildDefinitions(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful)
		{
			if (buildOption.BuildEntity)
			{
				//Build all entities
				List<IEntityDefinition> entityDefinitions = EntityDefinitionService.Current.RetrieveDefinitions(buildContext).NotOfType(typeof(IExtendedEntityDefinition)).Where((entity) => !entity.IsDerived).ToList();
				foreach (IEntityDefinition entityDefinition in entityDefinitions)
				{
					Boolean successful = this.GenerateModelDefinitionsToFile(entityDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}

				//Build all Queries
				List<IQueryServiceDefinition> queryServiceDefinitions = QueryServiceDefinitionService.Current.RetrieveDefinitions(buildContext).ToList();
				foreach (IQueryServiceDefinition queryDefinition in queryServiceDefinitions)
				{
					if (buildOption.LibraryBuildOptions[queryDefinition.LibraryDefinition.Id].BuildProcess)
					{
						Boolean successful = this.GenerateModelDefinitionsToFile(queryDefinition, projectBuildPath, buildContext);
						isSuccessful[0] = isSuccessful[0] && successful;
					}
				}

				// Entity and query files are written to an individual folder first, then merged
				// into one combined file and the folder is removed. Skipping the merge when both
				// lists are empty avoids merging a folder that was never written.
				if (entityDefinitions.IsNotEmpty() || queryServiceDefinitions.IsNotEmpty())
				{
					FileSystemAccessService.Current.MergeDirectoryContent(FileSystemPathService.Current.GetIndividualEntityBuildPath(ProjectDefinition.Current.Name, projectBuildPath), FileSystemPathService.Current.GetCombinedEntityBuildFilePath(ProjectDefinition.Current.Name, projectBuildPath));
					this.RemoveIndividualEntityPath(FileSystemPathService.Current.GetIndividualEntityBuildPath(ProjectDefinition.Current.Name, projectBuildPath));
				}
			}
		}

		/// <summary>
		/// Processes the main process and element build definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		/// <param name="buildViewElementDefinition">The build view element definition.</param>
		private void ProcessMainProcessAndElementBuildDefinitions(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful, IViewDefinition buildViewElementDefinition)
		{
			if (!buildOption.TestMode)
			{
				BuildLibraryDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful);
				Boolean tryElementPack = buildViewElementDefinition != null;
				// Element packs are built by this call only when a single view is targeted; the
				// full build leaves element packs to ProcessElementPackBuildDefinitions.
				this.ProcessElementModels<IViewDefinition>(ModelType.View, projectBuildPath, buildOption, buildContext, isSuccessful, buildViewElementDefinition, null);
				if (tryElementPack)
				{
					IList<IViewElementPackDefinition> viewElementPacksDependencies = this.RetrieveViewElementPackDependencies(buildContext, buildViewElementDefinition);
					this.ProcessElementModels<IViewElementPackDefinition>(ModelType.ViewElementPack, projectBuildPath, buildOption, buildContext, isSuccessful, null, viewElementPacksDependencies);
				}
			}
		}

		/// <summary>
		/// Processes the view element pack build definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		/// <param name="buildElementPackDefinition">The build element pack definition.</param>
		private void ProcessElementPackBuildDefinitions(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful, IViewElementPackDefinition buildElementPackDefinition)
		{
			if (!buildOption.TestMode)
			{
				Boolean tryElementPack = buildElementPackDefinition != null;
				IList<IViewElementPackDefinition> viewElementPacksDependencies = null;
				if (tryElementPack)
				{
					BuildLibraryDefinitions(projectBuildPath, buildOption, buildContext, isSuccessful);
					viewElementPacksDependencies = this.RetrieveViewElementPackDependencies(buildContext, buildElementPackDefinition);
				}

				this.ProcessElementModels<IViewElementPackDefinition>(ModelType.ViewElementPack, projectBuildPath, buildOption, buildContext, isSuccessful, buildElementPackDefinition, viewElementPacksDependencies);
			}
		}

		/// <summary>
		/// Retrieves the view element pack dependencies.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="viewDefinition">The view definition.</param>
		/// <returns>IList&lt;IViewElementPackDefinition&gt;.</returns>
		private IList<IViewElementPackDefinition> RetrieveViewElementPackDependencies(IOperatingContext operatingContext, IViewElementContainerDefinition viewDefinition)
		{
			// Each dependent pack is wrapped as a preview wrapper so the build uses its in-context
			// form instead of the stored definition.
			return viewDefinition.RetrieveViewElementPackDependencies().Select((elementPack) => elementPack.CreatePreviewWrapper(operatingContext) as IViewElementPackDefinition).ToList();
		}

		/// <summary>
		/// Builds the view element definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		private void BuildLibraryDefinitions(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful)
		{
			foreach (IViewElementDefinition viewElementDefinition in ViewElementDefinitionService.Current.RetrieveDefinitions(buildContext))
			{
				if (buildOption.LibraryBuildOptions[viewElementDefinition.LibraryDefinition.Id].BuildView)
				{
					Guard.State(viewElementDefinition.IsMissingModel, () => String.Format("Attempting to build Missing View Element {0}", viewElementDefinition.Name));

					Boolean successful = this.GenerateModelDefinitionsToFile(viewElementDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}
		}

		/// <summary>
		/// Processes the locale build definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildDebug">Indicates whether to build debug version.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		/// <param name="previewDefinition">The preview definition.</param>
		/// <param name="buildOption">The build option.</param>
		private void ProcessLocaleBuildDefinitions(String projectBuildPath, Boolean buildDebug, IBuildContext buildContext, Boolean[] isSuccessful, IViewElementContainerDefinition previewDefinition, BuildOption buildOption)
		{
			if (buildOption.BuildView && !buildOption.TestMode)
			{
				ILibraryDefinition library = ProjectDefinition.Current.ImplementationLibrary;
				// Without an implementation library a preview build falls back to the preview
				// definition's library; with neither, no locales are built.
				if (library == null && previewDefinition != null)
				{
					library = previewDefinition.LibraryDefinition;
				}

				if (library != null)
				{
					List<String> supportedLocales = LocaleDefinitionService.Current.FindSupportedLocales(ProjectDefinition.Current, library).ToList();
					if (supportedLocales.IsNotEmpty())
					{
						foreach (String locale in supportedLocales)
						{
							Boolean successful = this.GenerateLocaleToFile(locale, projectBuildPath, buildDebug, library, buildContext);
							isSuccessful[0] = isSuccessful[0] && successful;
						}
					}
				}
			}
		}

		/// <summary>
		/// Processes the external process definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		private void ProcessExternalProcessDefinitions(String projectBuildPath, IBuildContext buildContext, Boolean[] isSuccessful)
		{
			foreach (IExternalProcessDefinition externalProcessDefinition in ExternalProcessDefinitionService.Current.RetrieveDefinitions(buildContext))
			{
				Boolean successful = this.GenerateModelDefinitionsToFile(externalProcessDefinition, projectBuildPath, buildContext);
				isSuccessful[0] = isSuccessful[0] && successful;
			}
		}

		/// <summary>
		/// Processes the data transfer definitions.
		/// </summary>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		private void ProcessDataTransferDefinitions(String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful)
		{
			foreach (IDataTransferDefinition dataTransferDefinition in DataTransferDefinitionService.Current.RetrieveDefinitions(buildContext))
			{
				if (buildOption.LibraryBuildOptions[dataTransferDefinition.LibraryDefinition.Id].BuildProcess)
				{
					Guard.State(dataTransferDefinition.IsMissingModel, () => String.Format("Attempting to build Missing Data Transfer {0}", dataTransferDefinition.Name));

					Boolean successful = this.GenerateModelDefinitionsToFile(dataTransferDefinition, projectBuildPath, buildContext);
					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}
		}

		/// <summary>
		/// Process the element models.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="modelTypeId">The model type.</param>
		/// <param name="projectBuildPath">The project build path.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="buildContext">The build context.</param>
		/// <param name="isSuccessful">The is successful.</param>
		/// <param name="buildViewElementDefinitionn">The build view element definition.</param>
		/// <param name="viewElementPacksDependencies">The view element packs dependencies.</param>
		private void ProcessElementModels<T>(ModelType modelTypeId, String projectBuildPath, BuildOption buildOption, IBuildContext buildContext, Boolean[] isSuccessful, T buildViewElementDefinitionn, IList<T> viewElementPacksDependencies)
			where T : class, IViewElementContainerDefinition
		{
			Boolean buildDebug = Settings.Current.UserSettings.BuildMode == ProjectBuildMode.Debug;

			String currentTheme = ProjectDefinition.Current.DisplaySettings.DefaultTheme;

			List<ThemeResource> styleResources = ThemeResourceService.Current.RetrieveStyleResources(currentTheme).Where((resource) => FilterStyleSheets(resource, buildDebug)).ToList();
			foreach (T elementContainerDefinition in this.RetrieveElementContainerDefinitions(modelTypeId, buildContext, buildViewElementDefinitionn))
			{
				// A missing model stops the whole build by throwing, even when its library is not
				// selected for building.
				Guard.State(elementContainerDefinition.IsMissingModel, () => String.Format("Attempting to build Missing View Element Container {0}", elementContainerDefinition.Name));
				if (buildOption.LibraryBuildOptions[elementContainerDefinition.LibraryDefinition.Id].BuildView)
				{
					T currentViewElementContainerDefinition = elementContainerDefinition;

					// Testing the identity will always fail using element packs, so check for this case before we run into the guarding
					if (buildViewElementDefinitionn != null && Object.Equals(elementContainerDefinition.Id, buildViewElementDefinitionn.Id))
					{
						currentViewElementContainerDefinition = buildViewElementDefinitionn;
					}
					else if (viewElementPacksDependencies.IsNotEmpty())
					{
						T matchedElementPack = viewElementPacksDependencies.FirstOrDefault((elementPack) => Object.Equals(elementPack.Id, elementContainerDefinition.Id));
						if (matchedElementPack != null)
						{
							currentViewElementContainerDefinition = matchedElementPack;
						}
					}

					Boolean successful = this.GenerateModelDefinitionsToFile(currentViewElementContainerDefinition, projectBuildPath, buildContext);

					// The display is not attempted when model generation failed, so one failure is
					// reported once.
					if (successful)
					{
						// View displays are generated for every view, but for element packs only
						// when a single pack is targeted.
						if (modelTypeId == ModelType.View || (modelTypeId == ModelType.ViewElementPack && buildViewElementDefinitionn != null))
						{
							successful = this.GenerateViewDisplaysToFile(currentViewElementContainerDefinition, styleResources, buildDebug, projectBuildPath, buildContext);
						}
					}

					isSuccessful[0] = isSuccessful[0] && successful;
				}
			}
		}

		#endregion Build Utility

		#region View Utility      

		/// <summary>Writes the web content.</summary>
		/// <param name="viewDefinitions">The view definitions.</param>
		/// <param name="elementPackDefinitions">The element pack definitions.</param>
		/// <param name="resourcesPath">The resources path.</param>
		/// <param name="isPreviewBuild">If set to <c>true</c> [is preview build].</param>
		/// <param name="buildOption">The build option.</param>
		private void WriteWebContent(IEnumerable<IViewDefinition> viewDefinitions, IEnumerable<IViewElementPackDefinition> elementPackDefinitions, String resourcesPath, Boolean isPreviewBuild, BuildOption buildOption)
		{
			HashSet<ViewElementResourceReference> scriptResourceReferences = new HashSet<ViewElementResourceReference>(ViewDefinitionService.Current.RetrieveAllReferencedResources(viewDefinitions).Scripts.Union(ViewElementPackDefinitionService.Current.RetrieveAllReferencedResources(elementPackDefinitions).Scripts));
			if (isPreviewBuild)
			{
				// Preview builds also need the scripts of the page view element and its
				// dependencies, which no view might reference directly.
				foreach (ViewElementResourceReference resourceReference in ViewElementDefinitionService.Current.RetrieveDependencies(ViewElementDefinitionService.Current.PageViewElementDefinition).Union(new IViewElementDefinition[] { ViewElementDefinitionService.Current.PageViewElementDefinition }).Where((dependency) => dependency.ReferencedResources != null).SelectMany((dependency) => dependency.ReferencedResources.Scripts))
				{
					scriptResourceReferences.Add(resourceReference);
				}
			}

			// Scripts are split by IsComponent: common ones are copied as folders, components are
			// merged into one project script.
			HashSet<ViewElementResourceReference> commonLibraryResources = new HashSet<ViewElementResourceReference>(scriptResourceReferences.Where((resourceReference) => !resourceReference.IsComponent));
			HashSet<ViewElementResourceReference> componentLibraryResources = new HashSet<ViewElementResourceReference>(scriptResourceReferences.Where((resourceReference) => resourceReference.IsComponent));

			this.WriteCommonLibraryResources(resourcesPath, commonLibraryResources);
			this.WriteComponentLibraryResources(resourcesPath, componentLibraryResources, buildOption, isPreviewBuild);
		}

		/// <summary>Writes the common library resources.</summary>
		/// <param name="resourcesPath">The resources path.</param>
		/// <param name="resources">The script resource references.</param>
		private void WriteCommonLibraryResources(String resourcesPath, HashSet<ViewElementResourceReference> resources)
		{
			//Copy the resources of the top level libraries onto the resources path.
			IEnumerable<ILibraryDefinition> libraries = ProjectDefinition.Current.Libraries.Where((library) => library.ParentLibrary == null);
			HashSet<String> nonMinifiedPaths = new HashSet<String>();
			foreach (ViewElementResourceReference resourceReference in resources)
			{
				// Only group names are kept, so several scripts in one group lead to a single
				// folder copy.
				nonMinifiedPaths.Add(resourceReference.GroupName);
			}

			String scriptsPath = Path.Combine(resourcesPath, ProjectDefinition.Current.Group);
			foreach (ILibraryDefinition library in libraries)
			{
				String resourcesLibraryPath = FileSystemPathService.Current.GetWebResourcesPath(ProjectDefinition.Current, library);
				if (FileSystemAccessService.Current.DirectoryExists(resourcesLibraryPath))
				{
					foreach (String nonMinifiedPath in nonMinifiedPaths)
					{
						String resourcesLibraryCopyPath = Path.Combine(resourcesLibraryPath, nonMinifiedPath);
						if (FileSystemAccessService.Current.DirectoryExists(resourcesLibraryCopyPath))
						{
							String resourcesCopyPath = Path.Combine(resourcesPath, nonMinifiedPath);
							FileSystemAccessService.Current.CopyFiles(resourcesLibraryCopyPath, resourcesCopyPath, true);
						}
					}
				}

				//Also copy the custom stylesheets when building
				String stylesLibraryPath = FileSystemPathService.Current.GetStylesPath(ProjectDefinition.Current, library);
				if (FileSystemAccessService.Current.DirectoryExists(stylesLibraryPath))
				{
					FileSystemAccessService.Current.CopyFiles(stylesLibraryPath, scriptsPath, true);
				}
			}
		}

		/// <summary>Writes the component library resources.</summary>
		/// <param name="resourcesPath">The resources path.</param>
		/// <param name="resources">The script resource references.</param>
		/// <param name="buildOption">The build option.</param>
		/// <param name="isPreviewBuild">If set to <c>true</c> [is preview build].</param>
		private void WriteComponentLibraryResources(String resourcesPath, HashSet<ViewElementResourceReference> resources, BuildOption buildOption, Boolean isPreviewBuild)
		{
			List<String> componentFilePaths = new List<String>();
			foreach (ViewElementResourceReference resourceReference in resources)
			{
				String componentFilePath = this.DetermineComponentFilePath(resourceReference);
				if (componentFilePath.IsNotEmpty())
				{
					componentFilePaths.Add(componentFilePath);
				}
			}

			String scriptsPath = Path.Combine(resourcesPath, ProjectDefinition.Current.Group, "scripts");
			FileSystemAccessService.Current.CreateDirectory(scriptsPath);

			if (componentFilePaths.IsNotEmpty())
			{
				// All component scripts are merged in the order found into one file named after
				// the project.
				String combinedComponentsScriptsFilePath = Path.Combine(scriptsPath, $"{ProjectDefinition.Current.Name}.js");
				FileSystemAccessService.Current.MergeTextFiles(componentFilePaths, combinedComponentsScriptsFilePath);

				// Minification when building neither a preview nor in debug mode
				if (!isPreviewBuild && !buildOption.DebugMode)
				{
					this.WriteMinimizedContent(scriptsPath, combinedComponentsScriptsFilePath);
					FileSystemAccessService.Current.RemoveFile(combinedComponentsScriptsFilePath);
				}
			}

			// Only preview builds need the preview script of the core library
			if (isPreviewBuild)
			{
				String foundationalScriptsPath = FileSystemPathService.Current.GetScriptsPath(ProjectDefinition.Current, ProjectDefinition.Current.CoreLibrary);
				String foundationalTokenHelperScriptFileName = $"{Settings.Current.PreviewScriptName}.js";
				String foundationalTokenHelperScriptSourcePath = Path.Combine(foundationalScriptsPath, foundationalTokenHelperScriptFileName);

				if (FileSystemAccessService.Current.FileExists(foundationalTokenHelperScriptSourcePath))
				{
					String foundationalTokenHelperScriptTargetPath = Path.Combine(scriptsPath, foundationalTokenHelperScriptFileName);

					// An existing preview script at the target is never overwritten.
					if (!FileSystemAccessService.Current.FileExists(foundationalTokenHelperScriptTargetPath))
					{
						FileSystemAccessService.Current.CopyFile(foundationalTokenHelperScriptSourcePath, foundationalTokenHelperScriptTargetPath);
					}
				}
			}
		}

		/// <summary>
		/// Determines the component file path.
		/// </summary>
		/// <param name="resourceReference">The resource reference.</param>
		/// <returns>System.String.</returns>
		private String DetermineComponentFilePath(ViewElementResourceReference resourceReference)
		{
			String componentFilePath = this.DetermineComponentFilePath(resourceReference, resourceReference.LibraryDefinition);
			if (componentFilePath.IsNotEmpty())
			{
				return componentFilePath;
			}

			// When the resource is not in its own library, dependency libraries are searched in
			// order and the first existing file wins; null means it is found nowhere and is
			// skipped.
			foreach (ILibraryDefinition dependentLibrary in resourceReference.LibraryDefinition.Dependencies)
			{
				componentFilePath = this.DetermineComponentFilePath(resourceReference, dependentLibrary);
				if (componentFilePath.IsNotEmpty())
				{
					return componentFilePath;
				}
			}

			return null;
		}

		/// <summary>
		/// Determines the component file path.
		/// </summary>
		/// <param name="resourceReference">The resource reference.</param>
		/// <param name="library">The library.</param>
		/// <returns>System.String.</returns>
		private String DetermineComponentFilePath(ViewElementResourceReference resourceReference, ILibraryDefinition library)
		{
			String filePath = Path.Combine(FileSystemPathService.Current.GetLibraryPath(ProjectDefinition.Current, library), resourceReference.RelativePath, resourceReference.Name);
			if (!FileSystemAccessService.Current.FileExists(filePath))
			{
				return null;
			}

			return filePath;
		}

		/// <summary>
		/// Writes the minimized content.
		/// </summary>
		/// <param name="scriptsPath">The scripts path.</param>
		/// <param name="combinedComponentsScriptsFilePath">The combined components scripts file path.</param>
		private void WriteMinimizedContent(String scriptsPath, String combinedComponentsScriptsFilePath)
		{
			try
			{
				String minifiedPath = Path.Combine(scriptsPath, ProjectDefinition.Current.Name + Settings.Current.MinifiedResourceSuffix + ".js");

				UglifyResult outputResult = Uglify.Js(File.ReadAllText(combinedComponentsScriptsFilePath), null, null);

				// The minified output is written before errors are checked, so a file may exist
				// even when minification reports an error.
				File.WriteAllText(minifiedPath, outputResult.Code);

				if (outputResult.HasErrors)
				{
					UglifyError error = outputResult.Errors.First();
					throw new Exception("Error compacting script - " + error.Message);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the error thrown just above, is rewrapped here, so the
				// message can carry the prefix twice and the original stack is lost.
				throw new Exception("Error compacting script - " + ex.Message);
			}
		}

		#endregion View Utility
	}
}
