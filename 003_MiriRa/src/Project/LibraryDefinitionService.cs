namespace MiriRa.Project
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;
	using Events;
	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Collection;
	using Renravel.Common.Events;
	using Renravel.Common.Identifiers;
	using Renravel.Common.ServiceLocation;
	using MiriRa.ExternalService;
	using MiriRa.WebService;
	using MiriRa.WebService.Interface;
	using BoundedContext;
	using Change;
	using Common;
	using Renravel.Dal.Interface;
	using DataTransfer;
	using Entity;
	using Localization;
	using Process;
	using Prism;
	using Prism.Events;
	using QueryService;
	using TypeDefinition;
	using View;

	/// <summary>
	///   Implementation of <see cref="ILibraryDefinitionService" />.
	/// </summary>
	[Singleton]
	public class LibraryDefinitionService : ILibraryDefinitionService
	{
		#region Constants

		/// <summary>
		///   The unit test namespace identifier.
		/// </summary>
		public const String TESTCASE_NAMESPACE_IDENTIFIER = "UnitTest.TestCase";

		#endregion Constants

		#region Fields

		/// <summary>
		///   The library dao.
		/// </summary>
		private readonly ILibraryDao _libraryDao;

		/// <summary>
		///   Backing field for <see cref="Libraries" />.
		/// </summary>
		private IDictionary<Identifier, ILibraryDefinition> _libraries;
		#endregion Fields

		#region Properties

		/// <summary>
		///   Gets the current instance.
		/// </summary>
		public static ILibraryDefinitionService Current { get { return ServiceFactory.Current.GetSingleton<ILibraryDefinitionService>(); } }
		#endregion Properties

		#region Construction

		/// <summary>
		///   Initializes a new instance of the <see cref="LibraryDefinitionService" /> class.
		/// </summary>
		/// <param name="libraryDao">The library dao.</param>
		public LibraryDefinitionService(ILibraryDao libraryDao)
		{
			_libraryDao = libraryDao;

			// Because the service is a singleton, this subscription is made once and lasts as long
			// as the service.
			LibraryCreatedEvent.SubscribeUsing(OnLibraryCreated);
		}

		#endregion Construction

		#region Methods

		/// <summary>
		/// Removes all library definitions.
		/// </summary>
		public void RemoveAllLibraryDefinitions()
		{
			try
			{
				// The null check allows this to be called before any library has been loaded.
				_libraries?.Clear();
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "removing all library definitions");
				throw;
			}
		}

		/// <summary>
		///   Retrieves all library definitions.
		/// </summary>
		/// <returns>The library definitions.</returns>
		public IEnumerable<ILibraryDefinition> RetrieveLibraries()
		{
			try
			{
				// Before the first load, this returns an empty sequence instead of null.
				// Otherwise, the live dictionary values are returned.
				return _libraries?.Values ?? Enumerable.Empty<ILibraryDefinition>();
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "retrieving all library definitions");
				throw;
			}
		}

		/// <summary>
		///   Retrieves all library definitions, including dependencies in the order they should be loaded.
		/// </summary>
		/// <param name="libraryDefinition">
		///   The library definition for which to find recursive dependencies.
		/// </param>
		/// <returns>The ordered library definitions.</returns>
		public IEnumerable<ILibraryDefinition> RetrieveOrderedDependencies(ILibraryDefinition libraryDefinition)
		{
			try
			{
				// OrderedHashSet keeps the order of insertion, which is the load order, while
				// rejecting duplicates reached through shared dependencies.
				var orderedLibraries = new OrderedHashSet<ILibraryDefinition>();
				RetrieveOrderedDependencies(libraryDefinition, orderedLibraries);
				return orderedLibraries;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "retrieving the ordered dependencies of the library [{0}]", libraryDefinition);
				throw;
			}
		}

		/// <summary>
		///   Retrieves all library definitions, in the order they should be loaded.
		///   This will return all lazy libraries! Take action to load them if you need them!
		/// </summary>
		/// <returns>The ordered library definitions.</returns>
		public IEnumerable<ILibraryDefinition> RetrieveOrderedLibraries()
		{
			try
			{
				// The returned sequence is lazy. It builds a new LazyLibraryDefinition for each
				// DCO every time it is enumerated.
				var allLibrariesWithDependencies = RetrieveLibraries().Select(libraryDefinition => libraryDefinition.LibraryDco).ToList();

				var sortedLibraryDcos = SortByDependency(allLibrariesWithDependencies);

				return sortedLibraryDcos
					.Select(libraryDco => new LazyLibraryDefinition(libraryDco));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "retrieving the ordered libraries");
				throw;
			}
		}

		/// <summary>
		/// Retrieves all test case definitions for a library.
		/// </summary>
		/// <param name="libraryDefinition">The library selected</param>
		/// <returns>All test case definitions for the library</returns>
		public IEnumerable<IEntityDefinition> RetrieveTestCaseDefinitions(ILibraryDefinition libraryDefinition)
		{
			try
			{
				return libraryDefinition
					.EntityDefinitions
					.Where(entityDefinition => ((INamespaceProvider)entityDefinition).Namespace.Name.Contains(TESTCASE_NAMESPACE_IDENTIFIER)
										 && entityDefinition.ProcessProperties.Any(processProperty => processProperty.ProcessDefinition.IsUnitTest))
					.OrderBy(entityDefinition => entityDefinition.Name);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "retrieving test case definitions for library [{0}]", libraryDefinition);
				throw;
			}
		}

		/// <summary>
		/// Determines if a library contains test case definitions.
		/// </summary>
		/// <param name="libraryDefinition">The library selected</param>
		/// <returns>True, if library contains unit test case</returns>
		public bool ContainsTestCaseDefinitions(ILibraryDefinition libraryDefinition)
		{
			try
			{
				return libraryDefinition
					.EntityDefinitions
					.Any(entityDefinition => ((INamespaceProvider)entityDefinition).Namespace.Name.Contains(TESTCASE_NAMESPACE_IDENTIFIER) &&
											 entityDefinition.ProcessProperties.Any(processProperty => processProperty.ProcessDefinition.IsUnitTest));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "determining whether library [{0}] contains test case definitions", libraryDefinition);
				throw;
			}
		}

		/// <summary>
		///   Loads the libraries.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>
		///   The loaded library definitions.
		/// </returns>
		public IEnumerable<ILibraryDefinition> LoadLibraries(ProjectDco projectDco, IOperatingContext operatingContext)
		{
			try
			{
				return LoadLibraries(projectDco, operatingContext, _libraryDao.RetrieveLibraryData(projectDco));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "loading libraries for project [{0}]", projectDco);
				throw;
			}
		}

		/// <summary>
		///   Loads the libraries.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="libraryDcos">The library dcos to load.</param>
		/// <returns>
		///   The loaded library definitions.
		/// </returns>
		public IEnumerable<ILibraryDefinition> LoadLibraries(
			ProjectDco projectDco,
			IOperatingContext operatingContext,
			IEnumerable<LibraryDco> libraryDcos)
		{
			try
			{
				// The dictionary is created lazily on the first load and then reused across
				// reloads. Because of this, libraries registered by an earlier load stay in it
				// unless RemoveAllLibraryDefinitions was called before.
				_libraries ??= new Dictionary<Identifier, ILibraryDefinition>();

				// The libraries are sorted before anything is removed, so a failure in the sort
				// leaves the current model definitions in place.
				var orderedLibraryDcoList = SortByDependency(libraryDcos.ToList());

				// Every model service is emptied before the new libraries are loaded, so models
				// from a previously loaded project cannot remain next to the new ones.
				RemoveAllModelDefinitions();

				var orderedLibraries = LoadLibraryDefinitions(projectDco, orderedLibraryDcoList, operatingContext);

				CompositeEventBase<RenravelStartupStatusEvent, RenravelStartupStatusEventData>.PublishEvent(new RenravelStartupStatusEventData("Initializing type system"));

				// Cached extended-entity data may refer to entities from before the reload. It is
				// invalidated only after all libraries are loaded and before the model types are
				// registered.
				foreach (var entityDefinition in EntityDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current).OfType<IExtendedEntityDefinition>())
				{
					entityDefinition.InvalidateExtendedEntityCache();
				}

				// Loaded definitions become immutable before their types are registered. After
				// this point, any change has to go through a clone, as CloneLibraryForPersistence
				// does, or through an explicit IsImmutable toggle.
				ModelDefinitionServicesUtil.ForAll(service =>
				{
					service.MarkAllImmutable();
					service.RegisterAllModelTypes(operatingContext);
				});
				ModelDefinitionResourceServicesUtil.ForAll(service => service.MarkAllImmutable());

				// This must run after MarkAllImmutable, because the replace methods switch
				// immutability off and on again for each variable or parameter they change.
				ReplaceEntityDataTypes(projectDco, operatingContext);
				return orderedLibraries;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "loading libraries for project [{0}]", projectDco);
				throw;
			}
		}

		/// <summary>
		///   Finds a library definition by its ID.
		/// </summary>
		/// <param name="libraryId">The ID.</param>
		/// <returns>The library definition.</returns>
		public ILibraryDefinition FindById(Identifier libraryId)
		{
			try
			{
				ILibraryDefinition library = null;
				// A null result means no library with this id is registered, or nothing has been
				// loaded yet.
				if (_libraries != null && _libraries.ContainsKey(libraryId))
				{
					library = _libraries[libraryId];
				}

				return library;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "finding library with ID [{0}]", libraryId);
				throw;
			}
		}

		/// <summary>
		///   Finds a library definition by its name.
		/// </summary>
		/// <param name="libraryName">The name.</param>
		/// <returns>The library definition.</returns>
		public ILibraryDefinition FindByName(string libraryName)
		{
			try
			{
				// Unlike FindById, this throws if no libraries have been loaded yet, because
				// _libraries is dereferenced without a null check. Only the first library with a
				// matching name is returned.
				return _libraries.Select(pair => pair.Value).FirstOrDefault(library => library.Name == libraryName);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "finding library with name [{0}]", libraryName);
				throw;
			}
		}

		/// <summary>
		///   Synchronizes the library in project.
		/// </summary>
		/// <param name="projectDefinition">The project.</param>
		/// <param name="libraryDco">The library dco.</param>
		/// <param name="operatingContext">The operating context.</param>
		public void SynchronizeLibrary(
			IProjectDefinition projectDefinition,
			LibraryDco libraryDco,
			IOperatingContext operatingContext)
		{
			try
			{
				ProjectLocationService.Current.SynchronizeLibrary(projectDefinition, libraryDco);
				var projectDco = projectDefinition.ProjectDco;
				// The DCO is read again from storage after the first synchronization, so the
				// dependency walk uses the freshly synchronized dependency ids. First throws if
				// the library is no longer in storage.
				var currentLibraryDco = this._libraryDao.RetrieveLibraryData(projectDco).First(library => library.Id == libraryDco.Id);

				if (projectDefinition.ReferencedLibraries.Any(library => library.Id == libraryDco.Id))
				{
					// Only referenced libraries have their dependency chain synchronized as well.
					// That chain is re-sorted so that each dependency is synchronized before the
					// libraries that use it.
					var libraryDcos = this.RetrieveAllDependentLibraryIds(currentLibraryDco)
							.Distinct()
							.ToList();

					foreach (var dependantlibraryDco in SortByDependency(libraryDcos))
					{
						ProjectLocationService.Current.SynchronizeLibrary(projectDefinition, dependantlibraryDco);
					}
				}

				// The whole project definition is reloaded, which runs LoadLibraries again with
				// the synchronized data.
				ProjectDefinitionService.Current.LoadProjectDefinition(projectDefinition, operatingContext);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "synchronizing library [{0}] in project [{1}]", libraryDco, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Checks out a editable component.
		/// </summary>
		/// <param name="editableComponent">The editable component.</param>
		/// <param name="projectDefinition">The project.</param>
		public void CheckOut(IEditableComponent editableComponent, IProjectDefinition projectDefinition)
		{
			try
			{
				ProjectLocationService.Current.CheckOut(projectDefinition, editableComponent);
				LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(editableComponent.LibraryDefinition.Id));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "checking out model [{0}] from project [{1}]", editableComponent, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Renames a model.
		/// </summary>
		/// <param name="projectDefinition">The project.</param>
		/// <param name="editableComponent">The editable component.</param>
		/// <param name="newPersistencePathDetailsDco">The new persistance path details.</param>
		public void Rename(
			IProjectDefinition projectDefinition,
			IEditableComponent editableComponent,
			PersistencePathDetailsDco newPersistencePathDetailsDco)
		{
			try
			{
				ProjectLocationService.Current.Rename(projectDefinition, editableComponent.PersistencePathDetails, newPersistencePathDetailsDco);
				LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(editableComponent.LibraryDefinition.Id));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "renaming editable component [{0}] from project [{1}]", editableComponent, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Checks in a editable component.
		/// </summary>
		/// <param name="editableComponent">The editable component.</param>
		/// <param name="projectDefinition">The project.</param>
		public void CheckIn(IEditableComponent editableComponent, IProjectDefinition projectDefinition)
		{
			try
			{
				ProjectLocationService.Current.CheckIn(projectDefinition, editableComponent);
				LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(editableComponent.LibraryDefinition.Id));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "checking in model [{0}] to project [{1}]", editableComponent, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Enables version control tracking on the editable component.
		/// </summary>
		/// <param name="editableComponent">The editable component.</param>
		/// <param name="projectDefinition">The project.</param>
		public void EnableVersionControlTracking(IEditableComponent editableComponent, IProjectDefinition projectDefinition)
		{
			try
			{
				ProjectLocationService.Current.Add(projectDefinition, editableComponent);
				LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(editableComponent.LibraryDefinition.Id));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "enabling version control tracking for model [{0}] in project [{1}]", editableComponent, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Save a model
		/// </summary>
		/// <param name="editableComponent">The editable component.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="projectDefinition">The project.</param>
		public void SaveModel(IEditableComponent editableComponent, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
		{
			try
			{
				switch (editableComponent.ModelType)
				{
					case ModelType.Process:
						ProcessDefinitionService.Current.Save((IProcessDefinition)editableComponent, operatingContext);
						break;
					case ModelType.Entity:
						var entityDefinition = (IEntityDefinition)editableComponent;
						EntityDefinitionService.Current.Save(entityDefinition, operatingContext);
						break;
					case ModelType.SoapServiceProcess:
						SoapServiceProcessDefinitionService.Current.Save((ISoapServiceProcessDefinition)editableComponent, operatingContext);
						break;
					case ModelType.SoapServiceReference:
						SoapServiceReferenceDefinitionService.Current.Save((ISoapServiceReferenceDefinition)editableComponent, operatingContext);
						break;
					case ModelType.RestServiceReference:
						RestServiceReferenceDefinitionService.Current.Save((IRestServiceReferenceDefinition)editableComponent, operatingContext);
						break;
					case ModelType.RestServiceProcess:
						RestServiceProcessDefinitionService.Current.Save((IRestServiceProcessDefinition)editableComponent, operatingContext);
						break;
					case ModelType.GrpcServiceProcess:
						GrpcServiceProcessDefinitionService.Current.Save((IGrpcServiceProcessDefinition)editableComponent, operatingContext);
						break;
					case ModelType.GrpcServiceReference:
						GrpcServiceReferenceDefinitionService.Current.Save((IGrpcServiceReferenceDefinition)editableComponent, operatingContext);
						break;
					case ModelType.View:
						var viewDefinition = (IViewDefinition)editableComponent;
						ViewDefinitionService.Current.Save(viewDefinition, operatingContext);
						break;
					case ModelType.ViewElementPack:
						var viewElementPackDefinition = (IViewElementPackDefinition)editableComponent;
						ViewElementPackDefinitionService.Current.Save(viewElementPackDefinition, operatingContext);
						break;
					case ModelType.ViewElement:
						var viewElementDefinition = (IViewElementDefinition)editableComponent;
						ViewElementDefinitionService.Current.Save(viewElementDefinition, operatingContext);
						break;
					case ModelType.Locale:
						LocaleDefinitionService.Current.Save((ILocaleDefinition)editableComponent, operatingContext);
						break;
					case ModelType.ChangeLog:
						ChangeHistoryService.Current.Save((IChangeLog)editableComponent, operatingContext);
						break;
					case ModelType.QueryService:
						QueryServiceDefinitionService.Current.Save((IQueryServiceDefinition)editableComponent, operatingContext);
						break;
					case ModelType.ViewElementCompatibility:
						ViewElementCompatibilityService.Current.Save((IViewElementCompatibility)editableComponent, operatingContext);
						break;
					case ModelType.ExternalReference:
						ExternalReferenceDefinitionService.Current.Save((IExternalReferenceDefinition)editableComponent, operatingContext);
						break;
					case ModelType.ExternalProcess:
						ExternalProcessDefinitionService.Current.Save((IExternalProcessDefinition)editableComponent, operatingContext);
						break;
					case ModelType.DataTransfer:
						DataTransferDefinitionService.Current.Save((IDataTransferDefinition)editableComponent, operatingContext);
						break;
					default:
						// Each model type is handled by its own service. A model type that is not
						// listed here fails instead of being skipped silently.
						throw new ArgumentOutOfRangeException("Invalid ModelType, " + editableComponent.ModelType);
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "saving model [{0}] to project [{1}]", editableComponent, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Moves an editable component to another library.
		/// </summary>
		/// <param name="entityDefinition">The editable component.</param>
		/// <param name="targetLibraryDefinition">The library definition to move to.</param>
		/// <param name="operatingContext">The operating context</param>
		/// <param name="projectDefinition">The project.</param>
		public void MoveEntity(IEntityDefinition entityDefinition, ILibraryDefinition targetLibraryDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
		{
			try
			{
				var sourceEntityDefinition = EntityDefinitionService.Current.FindById(entityDefinition.Id);
				// The library prefix is removed from the start of the namespace. For example,
				// "Sales.NL.Orders" in library Sales with country code NL becomes ".Orders". The
				// full library name is used as a regex pattern, so dots in it match any character.
				var nameSpaceWithoutLibrary = Regex.Replace(sourceEntityDefinition.Namespace.Name, "^" + LibraryDefinitionService.GetFullLibraryNameString(sourceEntityDefinition.LibraryDefinition), string.Empty);
				// When the target is localized, its country code is appended to the remainder. For
				// example, ".Orders" becomes ".Orders.BE" for country code BE.
				nameSpaceWithoutLibrary += targetLibraryDefinition.ProvidesLocalizedModels ? "." + targetLibraryDefinition.LocalizationCountryCode : string.Empty;

				// The registered entity is immutable, so the namespace is changed on a clone, and
				// that clone is saved.
				var updatedNamespaceEntityDefinition = (IEntityDefinition)sourceEntityDefinition.Clone();

				updatedNamespaceEntityDefinition.Namespace = new NamespaceInfo(nameSpaceWithoutLibrary, targetLibraryDefinition, updatedNamespaceEntityDefinition.ModelType);

				// Save an updated copy if this entity definition
				SaveModel(updatedNamespaceEntityDefinition, operatingContext, projectDefinition);

				// Get the updated entity definition back from disk
				sourceEntityDefinition = EntityDefinitionService.Current.FindById(entityDefinition.Id);

				// Move to target
				MoveModel(sourceEntityDefinition, targetLibraryDefinition.LibraryDco, projectDefinition);
				// UpdateLibrary follows MoveModel because MoveModel reads model.LibraryDefinition
				// to publish the event for the source library.
				sourceEntityDefinition.UpdateLibrary(targetLibraryDefinition);

				// Only processes implemented locally on the entity move along with it. Processes
				// it merely references stay in their own library.
				foreach (var processDefinition in sourceEntityDefinition
														.ProcessProperties
														.Where(property => property.IsLocalImplementation)
														.Select(property => property.ProcessDefinition))
				{
					UpdateProcessDefinition(processDefinition, targetLibraryDefinition, projectDefinition);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "moving entity [{0}] to library [{1}] in project [{2}]", entityDefinition, targetLibraryDefinition, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Registers a library definition with the service.
		/// </summary>
		/// <param name="libraryDco">The library DCO.</param>
		/// <returns>
		///   The library definition.
		/// </returns>
		public ILibraryDefinition RegisterLibrary(LibraryDco libraryDco)
		{
			try
			{
				var lazyLibraryDefinition = new LibraryDefinition(libraryDco);
				// Add throws if a library with the same id is already registered. The dictionary
				// must also exist, meaning LoadLibraries has run, before this is called.
				_libraries.Add(lazyLibraryDefinition.Id, lazyLibraryDefinition);
				InitializeLibraryTimestamps(lazyLibraryDefinition);
				return lazyLibraryDefinition;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "registering library [{0}]", libraryDco);
				throw;
			}
		}

		/// <summary>
		///   Deletes an editable component from a library.
		/// </summary>
		/// <param name="editableComponent">The editableComponent.</param>
		/// <param name="projectDefinition">The project definition.</param>
		/// <param name="operatingContext">The operating context.</param>
		public void Delete(IEditableComponent editableComponent, IProjectDefinition projectDefinition, IOperatingContext operatingContext)
		{
			try
			{
				// The library id is captured before the delete, so the event can still be
				// published for that library after the component has been removed from storage.
				var libraryId = editableComponent.LibraryDefinition.Id;
				ProjectLocationService.Current.Delete(projectDefinition, editableComponent);

				// Only model definitions are also removed from their model-type service. Other
				// editable components are deleted from storage only.
				if (editableComponent is IModelDefinition modelDefinition)
				{
					ModelDefinitionServicesUtil.ForModelType(editableComponent.ModelType, service => service.Delete(modelDefinition, operatingContext));
				}

				LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(libraryId));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "deleting model [{0}] from project [{1}]", editableComponent, projectDefinition);
				throw;
			}
		}

		/// <summary>
		///   Updates the dependencies of library.
		/// </summary>
		/// <param name="libraryDefinition">
		///   The library definition of which the dependencies must be updated.
		/// </param>
		/// <param name="dependentUponLibraryIds">
		///   The library IDs on which the library is dependent.
		/// </param>
		public void UpdateDependencies(ILibraryDefinition libraryDefinition, IEnumerable<Identifier> dependentUponLibraryIds)
		{
			try
			{
				var dependentUponLibraryIdList = dependentUponLibraryIds.ToList();
				// The stored library definitions are immutable after loading. Dependencies are
				// therefore changed on a serialized-and-deserialized copy, and the copy is what
				// gets persisted.
				var library = CloneLibraryForPersistence(libraryDefinition);

				library.RefreshDependencies(dependentUponLibraryIdList);

				var unresolvedFiles = new List<string>();

				// If one or more dependant library files are missing, even
				// though, for example, compilation will continue without them
				// it would cause a problem as a missing library would not be
				// shown after the next refresh of the repository.
				var subscriptionToken = FileChangedEvent.SubscribeUsing(
					data =>
						{
							if (data.FileChangeType == FileChangeType.FileNotFound)
							{
								unresolvedFiles.Add(data.FilePath);
							}
						});

				// The dependency change of this library and the cascading localization updates
				// share one batch. If any step fails, they are discarded together.
				BatchChangeManagementService.Current.OpenLibraryDependenciesBatch(libraryDefinition.LibraryDco, ProjectDefinition.Current.Id);
				try
				{
					ProjectLocationService.Current.UpdateLibraryConfiguration(ProjectDefinition.Current, library);
					UpdateLocalizationLibraries(library);
				}
				catch
				{
					BatchChangeManagementService.Current.Discard();
					ProjectLocationService.Current.Undo(ProjectDefinition.Current, unresolvedFiles);
					FileChangedEvent.UnsubscribeFrom(subscriptionToken);
					throw;
				}

				// The handler is unsubscribed only after the batch closes, so notifications raised
				// while closing are still collected.
				BatchChangeManagementService.Current.Close();
				FileChangedEvent.UnsubscribeFrom(subscriptionToken);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "updating dependencies of library [{0}]", libraryDefinition);
				throw;
			}
		}

		/// <summary>
		///   Initializes the last update timestamps of the models in a library definition.
		/// </summary>
		/// <param name="libraryDefinition">The library definition.</param>
		public void InitializeLibraryTimestamps(LibraryDefinition libraryDefinition)
		{
			try
			{
				ModelDefinitionServicesUtil.ForAll(service => service.InitializeLastUpdateTimestampForLibrary(libraryDefinition));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "initializing timestamps for library [{0}]", libraryDefinition);
				throw;
			}
		}

		/// <summary>
		///   Gets the full name of the library.
		///   Selects the library name with the appended country code if applicable.
		/// </summary>
		/// <param name="libraryDefinition">The library definition for which to calculate the full name.</param>
		/// <returns>The full name of the library</returns>
		private static String GetFullLibraryNameString(ILibraryDefinition libraryDefinition)
			=> libraryDefinition.Name + (libraryDefinition.ProvidesLocalizedModels ? "." + libraryDefinition.LocalizationCountryCode : String.Empty);

		/// <summary>
		///   Removes all model definitions from the model definition services.
		/// </summary>
		private static void RemoveAllModelDefinitions()
		{
			ModelDefinitionServicesUtil.ForAll(service => service.RemoveAllDefinitions());
			ModelDefinitionResourceServicesUtil.ForAll(service => service.RemoveAllDefinitions());
			LocaleDefinitionService.Current.RemoveAllDefinitions();
		}

		/// <summary>
		///   Loads the model definitions into their respective services.
		/// </summary>
		/// <param name="modelDcosByModelType">The model dcos grouped by model type.</param>
		/// <param name="operatingContext">The operating context.</param>
		private static void LoadModelDefinitions(ILookup<ModelType, EditableComponentDco> modelDcosByModelType, IOperatingContext operatingContext)
		{
			ModelDefinitionServicesUtil.ForAll(service =>
			{
				CompositeEventBase<RenravelStartupStatusEvent, RenravelStartupStatusEventData>.PublishEvent(new RenravelStartupStatusEventData(service.ModelType));
				// The lookup indexer returns an empty sequence for a model type with no models, so
				// a service whose model type has no entries is loaded with an empty list.
				service.LoadModelDefinitions(modelDcosByModelType[service.ModelType].OfType<ModelDefinitionDco>().ToList(), operatingContext);
				service.InitializeLastUpdateTimestamps();
			});
		}

		/// <summary>
		///   Creates a model definition clone that is not immutable.
		/// </summary>
		/// <param name="libraryDefinition">The library definition for which to clone.</param>
		/// <returns>
		///   The library clone.
		/// </returns>
		private ILibraryDefinition CloneLibraryForPersistence(ILibraryDefinition libraryDefinition)
		{
			// A round trip through the DAO serializer creates a new LibraryDefinition over a new
			// DCO. The copy shares no state with the registered, immutable instance.
			return new LibraryDefinition(_libraryDao.DeserializeLibraryData(_libraryDao.SerializeLibraryData(libraryDefinition.LibraryDco)));
		}

		/// <summary>
		///   Creates a library and stores it.
		/// </summary>
		/// <param name="libraryDco">The library.</param>
		/// <returns>The created library</returns>
		private LibraryDefinition CreateLibrary(LibraryDco libraryDco)
		{
			var library = new LibraryDefinition(libraryDco);
			_libraries.Add(library.Id, library);
			InitializeLibraryTimestamps(library);

			return library;
		}

		/// <summary>
		///   Loads the models of the libraries and creates the library definitions.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="libraryDcos">The ordered library dcos.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The created library definitions.</returns>
		private IEnumerable<LibraryDefinition> LoadLibraryDefinitions(ProjectDco projectDco, List<LibraryDco> libraryDcos, IOperatingContext operatingContext)
		{
			// In order for all to be resolved, a full list of model definitions needed to be prepared
			var modelDcosByLibraryDco = libraryDcos.ToDictionary(
				libraryDco => libraryDco,
				libraryDco =>
				{
					CompositeEventBase<RenravelStartupStatusEvent, RenravelStartupStatusEventData>.PublishEvent(new RenravelStartupStatusEventData("Loading " + libraryDco.Name));
					return _libraryDao.RetrieveModels(projectDco, libraryDco);
				});

			// The models are grouped by type across all libraries. Each service therefore receives
			// its complete set in a single call, in the dependency order of the libraries.
			LoadModelDefinitions(
				libraryDcos
					.SelectMany(libraryDco => modelDcosByLibraryDco[libraryDco])
					.ToLookup(modelDco => modelDco.ModelType),
				operatingContext);

			var libraries = new List<LibraryDefinition>();
			foreach (var libraryDco in libraryDcos)
			{
				// CreateLibrary adds to _libraries with Add, which throws if the same library id
				// is already registered, for example after a reload that did not clear the
				// dictionary.
				var library = CreateLibrary(libraryDco);
				SetLibraryData(library, libraryDcos);
				libraries.Add(library);
			}

			return libraries;
		}

		/// <summary>
		///   Adds the other top level libraries as additional dependencies of a localization library.
		/// </summary>
		/// <param name="libraryDco">The library that has to be set.</param>
		/// <param name="libraryDcos">The library dcos being loaded.</param>
		private void SetLibraryData(LibraryDefinition libraryDco, IEnumerable<LibraryDco> libraryDcos)
		{
			// Only localization libraries are changed here. Every other top-level library in the
			// load set (ParentLibraryId is null, and the type is not Localization) becomes an
			// additional dependency, excluding the library itself.
			if (libraryDco.LibraryType == LibraryType.Localization)
			{
				var additionalDependentLibraryIds = libraryDcos
					.Where(currentLibraryDco => currentLibraryDco.LibraryType != LibraryType.Localization
												  && currentLibraryDco.ParentLibraryId == null
												  && !Equals(currentLibraryDco, libraryDco.LibraryDco))
					.Select(currentLibraryDco => currentLibraryDco.Id)
					.ToList();

				if (additionalDependentLibraryIds.IsNotEmpty())
				{
					libraryDco.AddAdditionalDependencies(additionalDependentLibraryIds);
				}
			}
		}

		/// <summary>
		/// Updates the localization libraries.
		/// </summary>
		/// <param name="changedLibrary">
		///   The library that has been changed.
		/// </param>
		private void UpdateLocalizationLibraries(ILibraryDefinition changedLibrary)
		{
			// Only non-localized libraries that directly depend on the changed library are
			// visited. Their localized variants are updated inside the loop.
			foreach (var libraryDefinition in RetrieveLibraries().Where(library => library.LocalizationCountryCode.IsEmpty()
																			  && library.Dependencies.Contains(changedLibrary)))
			{
				var library = CloneLibraryForPersistence(libraryDefinition);
				var oldLibraryDependencyIds = RetrieveDependencyIds(library);
				// This collects the non-localized dependencies of the changed library that the
				// dependent library does not have yet. For example, if the changed library depends
				// on {A, B} and the dependent has {A, C}, then B is added and the result is {A, C,
				// B}.
				var newLibraryDependencyIds = RetrieveDependencyIds(changedLibrary).Except(oldLibraryDependencyIds).ToList();
				// When nothing new is added, no batch is opened and the recursion stops for this
				// branch. This is what ends the cascade.
				if (newLibraryDependencyIds.Any())
				{
					oldLibraryDependencyIds.AddRange(newLibraryDependencyIds);
					library.RefreshDependencies(oldLibraryDependencyIds);

					BatchChangeManagementService.Current.OpenLibraryDependenciesBatch(library.LibraryDco, ProjectDefinition.Current.Id);
					try
					{
						ProjectLocationService.Current.UpdateLibraryConfiguration(ProjectDefinition.Current, library);
						foreach (var localLibrary in library.LocalizationLibraries.Select(localLibraryPair => localLibraryPair.Value))
						{
							var cloneLibrary = CloneLibraryForPersistence(localLibrary);
							// Every localized variant receives exactly the non-localized
							// dependency list of its parent library, replacing whatever list it
							// had before.
							cloneLibrary.RefreshDependencies(RetrieveDependencyIds(library));
							ProjectLocationService.Current.UpdateLibraryConfiguration(ProjectDefinition.Current, cloneLibrary);
						}
					}
					catch
					{
						BatchChangeManagementService.Current.Discard();
						throw;
					}
					BatchChangeManagementService.Current.Close();

					// Check down for all dependencies
					UpdateLocalizationLibraries(library);
				}
			}
		}

		/// <summary>
		/// Retrieves the library IDs on which the library is dependent.
		/// </summary>
		/// <param name="library">The library for which to find dependencies.</param>
		/// <returns>The IDs of dependent libraries</returns>
		private List<Identifier> RetrieveDependencyIds(ILibraryDefinition library)
			=> library.Dependencies.Where(dependency => dependency.LocalizationCountryCode.IsEmpty()).Select(dependency => dependency.Id).ToList();

		/// <summary>
		///   Replaces the entity data types of process variables and service parameters
		///   that are not part of the implementation library.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		private void ReplaceEntityDataTypes(ProjectDco projectDco, IOperatingContext operatingContext)
		{
			// Entity types are replaced only in implementation projects, and only for models
			// outside the implementation library.
			if (projectDco.ProjectType == ProjectType.Implementation)
			{
				ReplaceProcessVariableDataTypes(projectDco, operatingContext);
				ReplaceExternalProcessParameterDataTypes(projectDco, operatingContext);
				ReplaceRestServiceProcessParameterDataTypes(projectDco, operatingContext);
			}
		}

		/// <summary>
		///   Replaces the entity data types of the input and output variables of processes.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		private void ReplaceProcessVariableDataTypes(ProjectDco projectDco, IOperatingContext operatingContext)
		{
			foreach (var processDefinition in ProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
														.Where(processDefinition => !Equals(processDefinition.LibraryDefinition.Id, projectDco.ImplementationLibraryId)))
			{
				foreach (var variableDefinition in processDefinition.RetrieveInputOutputVariables())
				{
					var basicVariableDefinition = (IBasicVariableDefinition)variableDefinition;
					// Only entity-classified types are replaced. This is a flag test, so a type
					// classified as entity along with other flags also qualifies.
					if (basicVariableDefinition.DataType.Classification.HasFlag(TypeDefinitionClassification.Entity))
					{
						((IImmutableObject)variableDefinition).IsImmutable = false;
						basicVariableDefinition.DataType = TypeDefinitionExtensions.FindReplacementType(basicVariableDefinition.DataType, operatingContext);
						((IImmutableObject)variableDefinition).IsImmutable = true;
					}
				}
			}
		}

		/// <summary>
		///   Replaces the entity data types of the parameters of REST service processes.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		private void ReplaceRestServiceProcessParameterDataTypes(ProjectDco projectDco, IOperatingContext operatingContext)
		{
			foreach (var serviceDefinition in RestServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
														.Where(serviceDefinition => !Equals(serviceDefinition.LibraryDefinition.Id, projectDco.ImplementationLibraryId)))
			{
				// Union removes parameters that appear in both the input and the output list, so
				// each one is replaced only once.
				foreach (var parameter in Enumerable.Union<RestServiceProcessParameter>(serviceDefinition.InputParameters, serviceDefinition.OutputParameters))
				{
					if (parameter.DataType.Classification.HasFlag(TypeDefinitionClassification.Entity))
					{
						parameter.IsImmutable = false;
						parameter.DataType = TypeDefinitionExtensions.FindReplacementType(parameter.DataType, operatingContext);
						parameter.IsImmutable = true;
					}
				}
			}
		}

		/// <summary>
		///   Replaces the entity data types of the parameters of external processes.
		/// </summary>
		/// <param name="projectDco">The project data carrier object.</param>
		/// <param name="operatingContext">The operating context.</param>
		private void ReplaceExternalProcessParameterDataTypes(ProjectDco projectDco, IOperatingContext operatingContext)
		{
			foreach (var serviceDefinition in ExternalProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
														.Where(serviceDefinition => !Equals(serviceDefinition.LibraryDefinition.Id, projectDco.ImplementationLibraryId)))
			{
				foreach (var parameter in Enumerable.Union<ExternalProcessParameter>(serviceDefinition.InputParameters, serviceDefinition.OutputParameters))
				{
					if (parameter.DataType.Classification.HasFlag(TypeDefinitionClassification.Entity))
					{
						parameter.IsImmutable = false;
						parameter.DataType = TypeDefinitionExtensions.FindReplacementType(parameter.DataType, operatingContext);
						parameter.IsImmutable = true;
					}
				}
			}
		}

		/// <summary>
		///   Adds the dependencies of a library recursively, dependencies first.
		/// </summary>
		/// <param name="libraryDefinition">The library definition.</param>
		/// <param name="orderedLibraries">The ordered libraries found so far.</param>
		private void RetrieveOrderedDependencies(ILibraryDefinition libraryDefinition, OrderedHashSet<ILibraryDefinition> orderedLibraries)
		{
			// Dependencies are added after their own dependencies, and each is visited once. The
			// library passed in is not part of the result.
			foreach (var dependency in libraryDefinition.Dependencies)
			{
				if (!orderedLibraries.Contains(dependency))
				{
					RetrieveOrderedDependencies(dependency, orderedLibraries);
					orderedLibraries.Add(dependency);
				}
			}
		}

		/// <summary>
		///   Moves a process definition to another library.
		/// </summary>
		/// <param name="processDefinition">The process definition.</param>
		/// <param name="targetLibraryDefinition">The library definition to move to.</param>
		/// <param name="projectDefinition">The project definition.</param>
		private void UpdateProcessDefinition(IProcessDefinition processDefinition, ILibraryDefinition targetLibraryDefinition, IProjectDefinition projectDefinition)
		{
			MoveModel(processDefinition, targetLibraryDefinition.LibraryDco, projectDefinition);
			processDefinition.UpdateLibrary(targetLibraryDefinition);
		}

		/// <summary>
		///   Moves an editable component.
		/// </summary>
		/// <param name="model">The editable component.</param>
		/// <param name="libraryDco">The library DCO.</param>
		/// <param name="projectDefinition">The project definition.</param>
		private void MoveModel(IEditableComponent model, LibraryDco libraryDco, IProjectDefinition projectDefinition)
		{
			ProjectLocationService.Current.Move(projectDefinition, model, libraryDco);
			// Both the source and the target library raise a version-control event. The source id
			// is read from the model, which still points at its old library at this point.
			LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(model.LibraryDefinition.Id));
			LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(libraryDco.Id));
		}

		/// <summary>
		///   Sorts the library dcos so that each library follows the libraries it depends upon.
		/// </summary>
		/// <param name="libraryDcos">The library dcos to sort.</param>
		/// <returns>The sorted library dcos.</returns>
		private List<LibraryDco> SortByDependency(List<LibraryDco> libraryDcos)
		{
			// The order of the input only decides ties. Each entry is inserted after everything it
			// depends on. For example, with input [C(depends on B), B(depends on A), A], the
			// result is [A, B, C].
			var sortedLibraryDcos = new List<LibraryDco>();
			foreach (var libraryDco in libraryDcos)
			{
				AddSortedByDependency(libraryDco, libraryDcos, sortedLibraryDcos);
			}

			return sortedLibraryDcos;
		}

		/// <summary>
		///   Adds a library dco after the library dcos it depends upon.
		/// </summary>
		/// <param name="libraryDco">The library dco to add.</param>
		/// <param name="libraryDcos">All library dcos.</param>
		/// <param name="sortedLibraryDcos">The sorted library dcos so far.</param>
		private void AddSortedByDependency(LibraryDco libraryDco, List<LibraryDco> libraryDcos, List<LibraryDco> sortedLibraryDcos)
		{
			// Each declared dependency is placed before this library. Ids that match no entry in
			// libraryDcos are skipped, so a dependency outside the given set leaves no gap and
			// raises no error.
			if (libraryDco.DependentUponLibraryIds.Any())
			{
				foreach (var libraryId in libraryDco.DependentUponLibraryIds)
				{
					// Ids already placed are not walked again. This keeps a shared dependency from
					// being added twice, and it keeps repeated calls from the outer loop cheap.
					if (!sortedLibraryDcos.Any(sortedLibraryDco => sortedLibraryDco.Id == libraryId))
					{
						var dependencyDco = libraryDcos.FirstOrDefault(candidateDco => candidateDco.Id == libraryId);
						if (dependencyDco != null)
						{
							AddSortedByDependency(dependencyDco, libraryDcos, sortedLibraryDcos);
						}
					}
				}
			}

			// A localization library is placed after every Standard library that is not yet
			// sorted, whether or not it declares them as dependencies. This matches
			// SetLibraryData, which later adds the top-level non-localization libraries as extra
			// dependencies of each localization library. For example, with input [Loc, StdA,
			// StdB], the result is [StdA, StdB, Loc].
			if (libraryDco.LibraryType == LibraryType.Localization)
			{
				// Except is taken against the list as it stands now, so Standard libraries already
				// placed by the dependency walk above are not visited a second time.
				var standardLibraryDcos = libraryDcos
					.Except(sortedLibraryDcos)
					.Where(currentLibraryDco => currentLibraryDco.LibraryType == LibraryType.Library)
					.ToList();

				if (standardLibraryDcos.IsNotEmpty())
				{
					foreach (var standardLibraryDco in standardLibraryDcos)
					{
						AddSortedByDependency(standardLibraryDco, libraryDcos, sortedLibraryDcos);
					}
				}
			}

			// This duplicate check lets the same library be reached through several dependents,
			// through the outer loop and through the localization branch, and still appear only
			// once in the result.
			if (!sortedLibraryDcos.Any(sortedLibraryDco => sortedLibraryDco.Id == libraryDco.Id))
			{
				sortedLibraryDcos.Add(libraryDco);
			}
		}

		/// <summary>
		///   Updates the dependent libraries of changed library.
		/// </summary>
		/// <param name="currentLibraryDco">The current library data.</param>
		/// <returns>Return dependant libraries</returns>
		private List<LibraryDco> RetrieveAllDependentLibraryIds(LibraryDco currentLibraryDco)
		{
			var dependentLibraryIds = new List<LibraryDco>();

			foreach (var libraryId in currentLibraryDco.DependentUponLibraryIds)
			{
				// FindById returns null for an unknown id. Every id listed by the DCO must
				// therefore be registered, or dereferencing LibraryDco throws.
				var dco = FindById(libraryId).LibraryDco;

				// A library reached through several paths is added once per path, which is why the
				// caller applies Distinct.
				dependentLibraryIds.Add(dco);

				// Recursive
				dependentLibraryIds.AddRange(this.RetrieveAllDependentLibraryIds(dco));
			}

			return dependentLibraryIds;
		}

		/// <summary>
		/// Refreshes all library dependencies.
		/// </summary>
		private void RefreshLibraryDependencies()
		{
			// This runs on every LibraryCreatedEvent, so that existing libraries re-resolve their
			// dependencies, which may include the newly created library.
			if (_libraries.IsNotEmpty())
			{
				foreach (var library in _libraries.Values)
				{
					library.RefreshDependencies();
				}
			}
		}

		/// <summary>
		/// Handles the LibraryCreatedEvent event of the LibraryDefinitionService control.
		/// </summary>
		/// <param name="data">Containing the EventArgs instance with the event data.</param>
		private void OnLibraryCreated(LibraryCreatedEventData data)
		{
			RefreshLibraryDependencies();
		}
		#endregion Methods
	}
}
