/*
 * Manages the currently open project. It lists the known projects, loads a project into the static
 * ProjectDefinition.Current, reloads it after version-control operations, and turns pending or
 * synchronized file changes into EditedComponent lists. Every load goes through the private
 * LoadProjectDefinition, which resets debugger, settings, tag and library state, sorts the loaded
 * libraries into referenced and attached sets, and publishes begin and loaded events. The public
 * load overloads differ only in how libraries are fetched. Reloads read the project's local config
 * XML and rerun that load with isImplicit set to true. Each public method except the constructor
 * and Current logs any exception and rethrows it.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.DataTransfer;
using MiriRa.Debugging;
using MiriRa.Deployment;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.View;
using MiriRa.WebService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MiriRa.Project
{
    /// <summary>
    /// The instance keeps only its three collaborators; the loaded project itself lives in the
    /// static ProjectDefinition.Current. Loading, reloading, library creation and synchronization
    /// replace or change that static value, and the pending-change lookups read from it.
    /// </summary>
    [Singleton]
    public class ProjectDefinitionService : IProjectDefinitionService
    {
        private readonly ILibraryDefinitionService _libraryDefinitionService;
        private readonly IProjectDao _dao;
        private readonly IProjectLocationService _projectLocationService;

        /// <summary>
        /// Resolves the registered singleton from the service factory on every access; nothing is
        /// cached on this class.
        /// </summary>
        public static IProjectDefinitionService Current => Renravel.Common.ServiceLocation.ServiceFactory.Current.GetSingleton<IProjectDefinitionService>();

        /// <summary>
        /// Stores the collaborators as given, with no null checks.
        /// </summary>
        public ProjectDefinitionService(IProjectDao projectDao,ILibraryDefinitionService libraryDefinitionService,IProjectLocationService projectLocationService)
        {
            _dao = projectDao;
            _libraryDefinitionService = libraryDefinitionService;
            _projectLocationService = projectLocationService;
        }

        /// <summary>
        /// Returns null when the setting is null or empty, and publishes no event in that case. A
        /// failure in the DAO load is swallowed: the current project is cleared, a Fail event is
        /// published, and null is returned. The outer catch therefore sees only failures from
        /// reading the setting or from those two handlers, and it rethrows them.
        /// </summary>
        public ProjectDco RetrieveLastLoadedProjectDco()
        {
            try
            {
                var lastModifiedProject = Settings.Current.LastModifiedProject;
                if(!string.IsNullOrEmpty(lastModifiedProject))
                {
                    try
                    {
                        return _dao.LoadProject(lastModifiedProject);
                    }
                    catch (Exception)
                    {
                        // Current is cleared before the Fail event, so listeners handling it
                        // already see no open project.
                        ProjectDefinition.Current = null;
                        ProjectLoadedEvent.PublishEvent(new ProjectLoadedEventData(null, ProjectOpenedStatus.Fail));
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "loading last modified project");
                throw;
            }
        }

        /// <summary>
        /// Merges the DAO's projects with those reported by each project location. The DAO list is
        /// added as it is, without removing duplicates. A location's project is skipped only when
        /// the result already holds a project with the same Id and the same location name. That
        /// check includes projects added from earlier locations.
        /// </summary>
        public IEnumerable<ProjectDco> LoadProjects()
        {
            try
            {
                var result = new List<ProjectDco>();
                var loadedProjects = _dao.LoadProjects();
                if(loadedProjects != null)
                {
                    result.AddRange(loadedProjects);
                }

                var projectLocations = _projectLocationService.LoadProjectLocations();
                if(projectLocations != null)
                {
                    foreach(var location  in projectLocations)
                    {
                        var projectsOfLocation = _projectLocationService.LoadProjects(location);
                        if(projectsOfLocation != null)
                        {
                            foreach(var candidate in projectsOfLocation)
                            {
                                // Example: the DAO returns project A at location "L1". Location L1
                                // also reports A, so that copy is skipped. Location L2 reports A
                                // as well, and that copy is added, so the result holds two entries
                                // for A.
                                if(!result.Any(project => project.Id == candidate.Id && project.LocationDco.Name == candidate.LocationDco.Name))
                                {
                                    result.Add(candidate);
                                }
                            }
                        }
                    }
                }
                
               return result;
            }
            catch (Exception  e)
            {
                ExceptionLogger.LogException(e, "loading projects");
                throw;
            }
        }

        public void SaveLastLoadedProjectPath(IProjectDefinition projectDefinition)
        {
            try
            {
                // Saves the local project path, group and name of the given definition. A null
                // definition or LocationDco fails here and is logged and rethrown.
                Settings.Current.SaveLastLoadedProjectPath(projectDefinition.LocationDco.LocalProjectPath,projectDefinition.Group,projectDefinition.Name);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "saving path of project [{0}] as last modified project path", projectDefinition);
                throw;
            }
        }

        public void CheckIn(IList<string> filePaths, IProjectDefinition projectDefinition, string comment)
        {
            try
            {
                // Unlike Undo and GetLatestVersion, check-in does not reload the project
                // afterwards. It publishes one event without a library id, passing false; the Undo
                // overloads pass true.
                ProjectLocationService.Current.CheckIn(projectDefinition, filePaths, comment);
                LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(false));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "checking in changes to the specified files in project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <inheritdoc />
        public void CreateLibrary(IProjectDefinition projectDefinition, LibraryDco libraryDco)
        {
            try
            {
                // The whole sequence runs inside a location transaction. The library is created at
                // the location, registered, attached when it is top-level, and the transaction is
                // committed. The event is published only after the commit succeeds.
                ProjectLocationService.Current.BeginTransaction(projectDefinition);
                ProjectLocationService.Current.CreateLibrary(projectDefinition, libraryDco);
                var libraryDefinition = LibraryDefinitionService.Current.RegisterLibrary(libraryDco);
                // Only top-level libraries join AttachedLibraries, which matches
                // LoadProjectDefinition: a library that has a parent never appears in the attached
                // or referenced lists.
                if(libraryDefinition.ParentLibrary == null)
                {
                    // Union builds a new list and skips a definition that compares equal to one
                    // already attached, so the same library is not attached twice.
                    ProjectDefinition.Current.AttachedLibraries = ProjectDefinition.Current.AttachedLibraries.Union(new[] {libraryDefinition}).ToList();
                }
                ProjectLocationService.Current.CommitTransaction();
                LibraryCreatedEvent.PublishEvent(new LibraryCreatedEventData(libraryDefinition));
            }
            catch (Exception e)
            {
                // Rollback also runs when BeginTransaction itself threw, and when only the event
                // publishing failed after the commit.
                ProjectLocationService.Current.RollbackTransaction();
                ExceptionLogger.LogException(e, "creating library [{0}] in project [{1}]",libraryDco,projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// For an implementation project that has an implementation library, only that library is
        /// scanned. Otherwise the attached libraries are scanned; referenced libraries are never
        /// included. For each library, the changes are added in three groups: non-process models,
        /// then ordinary processes, then correction processes. The order matters because
        /// FindMissingProcess resolves owners from the entries already in result.
        /// </summary>
        public IEnumerable<EditedComponent> GetComponentsWithPendingChanges(IProjectDefinition projectDefinition)
        {
            try
            {
                var result = new List<EditedComponent>();
                List<ILibraryDefinition> libraryDefinitions;
                if (projectDefinition.ProjectType == ProjectType.Implementation && projectDefinition.ImplementationLibrary != null)
                {
                    libraryDefinitions = new List<ILibraryDefinition> { projectDefinition.ImplementationLibrary };
                }
                else
                {
                    // Copies the attached libraries into a new list, so the loop iterates a
                    // snapshot rather than the project's own collection.
                    libraryDefinitions = projectDefinition.AttachedLibraries.Select(libraryDefinition => libraryDefinition).ToList();
                }
                foreach (var libraryDefinition in libraryDefinitions)
                {
                    var changedModels = ProjectLocationService.Current.GetComponentsWithPendingChanges(projectDefinition, libraryDefinition.LibraryDco).ToList();
                    var changedProcesses = changedModels.Where(componentDco => componentDco.EditableComponent.ModelType == ModelType.Process).ToList();
                    // A component whose EditableComponent is not a ModelDefinitionDco reaches
                    // IsCorrectionProcess as null through the as-cast.
                    var correctionProcesses = changedProcesses.Where(componentDco => ProcessDefinitionService.Current.IsCorrectionProcess(componentDco.EditableComponent as ModelDefinitionDco, out _)).ToList();
                    // Except is a set operation, so repeated equal entries within a group come out
                    // only once.
                    var otherProcesses = changedProcesses.Except(correctionProcesses);
                    var otherModels = changedModels.Except(changedProcesses);

                    // Example: entity E, process P owned by E, and correction process C hinting at
                    // P. E is added first, so P can find E as its owner. P is added before C, so
                    // FindOwnerFromCorrectionProcess can find P and return E for C.
                    AddEditedComponentsForDeletedFilesToResult(otherModels, libraryDefinition, result);
                    AddEditedComponentsForDeletedFilesToResult(otherProcesses, libraryDefinition, result);
                    AddEditedComponentsForDeletedFilesToResult(correctionProcesses, libraryDefinition, result);
                }
                return result;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting models with pending changes for project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Convenience overload for the case where every change belongs to the same library.
        /// </summary>
        private void AddEditedComponentsForDeletedFilesToResult(IEnumerable<EditedComponentDco> missingFiles, ILibraryDefinition libraryDefinition, List<EditedComponent> editedComponents)
        {
            AddEditedComponentsForDeletedFilesToResult(missingFiles, component => libraryDefinition, editedComponents);
        }

        /// <summary>
        /// Maps each change record to an in-memory component by model type, so that a deleted file
        /// still yields a component. The typed helpers return the registered definition or build a
        /// placeholder. Process and DataTransfer also receive the list built so far, so they can
        /// resolve an owner or originator that is itself among the changes.
        /// </summary>
        private void AddEditedComponentsForDeletedFilesToResult(IEnumerable<EditedComponentDco> missingFiles, Func<EditableComponentDco, ILibraryDefinition> findLibrary, List<EditedComponent> editedComponents)
        {
            // ToList enumerates the source once, so lazy Where and Except inputs are evaluated a
            // single time.
            foreach(var file in missingFiles.ToList())
            {
                
                IEditableComponent component;
                switch (file.EditableComponent.ModelType)
                {
                    case ModelType.DomainModel:
                        // findLibrary is called only inside the typed cases; the default case
                        // never resolves a library.
                        component = FindMissingEntity(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.Process:
                        component = FindMissingProcess(findLibrary(file.EditableComponent), file.EditableComponent, editedComponents);
                        break;
                    case ModelType.View:
                        component = FindMissingView(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.ViewElementPack:
                        component = FindMissingViewElementPack(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.ExternalProcess:
                        component = FindMissingExternalProcess(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.InterfaceReference:
                        component = FindMissingExternalReference(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.SoapProvider:
                        component = FindMissingSoapServiceReference(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.SoapServiceProcess:
                        component = FindMissingSoapService(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.RestServiceProcess:
                        component = FindMissingRestService(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.RestProvider:
                        component = FindMissingRestServiceReference(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.QueryService:
                        component = FindMissingQueryService(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.DataTransfer:
                        component = FindMissingDataTransfer(findLibrary(file.EditableComponent), file.EditableComponent, editedComponents);
                        break;
                    case ModelType.GrpcProvider:
                        component = FindMissingGrpcServiceReference(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    case ModelType.GrpcServiceProcess:
                        component = FindMissingGrpcService(findLibrary(file.EditableComponent), file.EditableComponent);
                        break;
                    default:
                        // Any model type without a dedicated helper is looked up by id across the
                        // services, and no placeholder is built for it.
                        component = EditableComponentServicesUtil.FindComponentById(file.EditableComponent.Id);
                        break;
                }
                // Only the default lookup can produce null; every typed helper returns either the
                // registered definition or a newly built placeholder.
                if(component != null)
                {
                    editedComponents.Add(new EditedComponent(component, file.ChangeType));
                }
            }
        }

        /// <summary>
        /// Builds a placeholder only when no definition is registered. Unlike the process,
        /// data-transfer, view-element-pack and entity helpers, this one does not check
        /// IsMissingModel, so a registered but missing definition is returned as it is. The SOAP,
        /// REST, query-service, view, reference and external-process helpers below follow the same
        /// pattern.
        /// </summary>
        private IGrpcServiceProcessDefinition FindMissingGrpcService(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var grpcServiceProcessDefinition = GrpcServiceProcessDefinitionService.Current.FindById(component.Id);
            if(grpcServiceProcessDefinition == null)
            {
                grpcServiceProcessDefinition = new GrpcServiceProcessDefinition(component.Id,component.Library)
                {
                    Name = component.Name,
                    Namespace = new NamespaceInfo(component.NamespaceExtension,libraryDefinition,component.ModelType)
                };
            }
            return grpcServiceProcessDefinition;
        }

        private ISoapServiceProcessDefinition FindMissingSoapService(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var soapServiceDefinition = SoapServiceProcessDefinitionService.Current.FindById(component.Id);
            if(soapServiceDefinition == null)
            {
                soapServiceDefinition = new SoapServiceProcessDefinition(component.Id, component.Library)
                {
                    Name = component.Name,
                    Namespace = new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType)
                };
            }
            return soapServiceDefinition;
        }

        private IRestServiceProcessDefinition FindMissingRestService(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var restServiceDefinition = RestServiceProcessDefinitionService.Current.FindById(component.Id);
            if(restServiceDefinition == null)
            {
                // This placeholder is built from name, id and library only, with no namespace
                // assigned here.
                restServiceDefinition = new RestServiceProcessDefinition(component.Name, component.Id, component.Library);
            }
            return restServiceDefinition;
        }

        /// <inheritdoc />
        public void CheckIn(IList<IEditableComponent> editableComponents, IProjectDefinition projectDefinition, string comment)
        {
            try
            {
                // Publishes one event per component, each with that component's library id. N
                // components from the same library produce N events, and there is no reload.
                ProjectLocationService.Current.CheckIn(projectDefinition, editableComponents, comment);
                foreach(var editableComponent in editableComponents)
                {
                    LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(editableComponent.LibraryDefinition.Id,false));
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "checking in changes to the specified models in project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <inheritdoc />
        public void Undo(IProjectDefinition projectDefinition, IList<IEditableComponent> editableComponents)
        {
            try
            {
                // The project is reloaded before the events, so listeners handle them against the
                // reloaded project. The loop still reads LibraryDefinition from the component
                // instances passed in.
                ProjectLocationService.Current.Undo(projectDefinition, editableComponents);
                ReloadProject(projectDefinition);
                foreach (var editableComponent in editableComponents)
                {
                    LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(editableComponent.LibraryDefinition.Id,true));
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "undoing changes to the specified models in project [{0}]", projectDefinition);
                throw;
            }
        }

        public void GetLatestVersion(IProjectDefinition projectDefinition, IEditableComponent editableComponent)
        {
            try
            {
                // Reloads the project afterwards but publishes no version-control event.
                ProjectLocationService.Current.GetLatestVersion(projectDefinition,editableComponent);
                ReloadProject(projectDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting latest on the specified model [{0}] in project [{1}]",editableComponent,projectDefinition);
                throw;
            }
        }


        /// <inheritdoc />
        public void Undo(IProjectDefinition projectDefinition, IList<string> filePaths)
        {
            try
            {
                // Reverts by file path, reloads, and then publishes a single event without a
                // library id.
                ProjectLocationService.Current.Undo(projectDefinition, filePaths);
                ReloadProject(projectDefinition);
                LibraryVersionControlEvent.PublishEvent(new LibraryVersionControlEventData(true));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "undoing changes to the specified models in project [{0}]", projectDefinition);
                throw;
            }
        }

        public SynchronizedFileCollection Synchronize(IProjectDefinition projectDefinition)
        {
            try
            {
                var editedComponents = new List<EditedComponent>();
                // Captured before synchronization starts and passed to the synchronization log as
                // its start time.
                var startTime = DateTime.Now;
                var synchronizationResult = ProjectLocationService.Current.SynchronizeProject(projectDefinition);
                if(synchronizationResult != null)
                {
                    var nonModelFilesAffected = synchronizationResult.NonModelFilesAffected;
                    // Query-service deletions are dropped here, and AddSynchronizedFilesToResult
                    // drops new and modified query services too, so query services never appear in
                    // the result.
                    var missingFiles = synchronizationResult.DeletedFiles.Where(file => file.EditableComponent.ModelType != ModelType.QueryService).ToList();
                    // Deleted files are mapped before ReloadProject, so the lookups run against
                    // the definitions loaded before synchronization. Each file's library is found
                    // by matching its Library against each library's LibraryDco in the current
                    // project. New and modified files are mapped after the reload, by file path,
                    // against the reloaded definitions.
                    AddEditedComponentsForDeletedFilesToResult(missingFiles, component => ProjectDefinition.Current.Libraries.FirstOrDefault(library => component.Library.Equals(library.LibraryDco)), editedComponents);
                    ReloadProject(projectDefinition);
                    AddSynchronizedFilesToResult(synchronizationResult.NewFiles, editedComponents, ComponentChangeType.Add);
                    AddSynchronizedFilesToResult(synchronizationResult.ModifiedFiles, editedComponents, ComponentChangeType.Edit);
                    if(!nonModelFilesAffected)
                    {
                        // If the source has not already flagged non-model files, they are inferred
                        // by comparing counts. Example: 2 deleted, 1 new and 1 modified file give
                        // 4 records. If the new file matches no model, only 3 components result,
                        // so the flag becomes true. Dropped query services and unmapped deletions
                        // raise the flag the same way.
                        nonModelFilesAffected = (synchronizationResult.DeletedFiles.Count() + synchronizationResult.NewFiles.Count() + synchronizationResult.ModifiedFiles.Count()) != editedComponents.Count();
                    }
                    return SynchronizationLoggingService.Current.LogSynchronization(editedComponents,startTime,nonModelFilesAffected);
                }
                // When the location returns no result, nothing is reloaded or logged and null is
                // returned.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "synchronizing project [{0}]",projectDefinition);
                throw;
            }
        }

        public void LoadProjectDefinition(IProjectDefinition projectDefinition,IOperatingContext operatingContext)
        {
            try
            {
                // The returned definition is discarded. Each load layer logs and rethrows, so one
                // failure in the private load is logged at every level it passes through.
                LoadProjectDefinition(projectDefinition.LocationDco,projectDefinition.ProjectDco,operatingContext);
            }
            catch (Exception  e)
            {
                ExceptionLogger.LogException(e, "loading project [{0}]", projectDefinition);
                throw;
            }
        }

        public void EnsureVersionControlConfigured(IProjectDefinition projectDefinition)
        {
            try
            {
                // Delegates to the injected location service; only logging and rethrow are added
                // here.
                _projectLocationService.EnsureVersionControlConfigured(projectDefinition);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "ensuring version control is configured for project [{0}]", projectDefinition);
                throw;
            }
        }

        public IProjectDefinition LoadProjectDefinition(LocationDco locationDco, ProjectDco projectDco,IOperatingContext operatingContext)
        {
            try
            {
                // Loads with isImplicit set to false, so the loaded event marks this as an
                // explicit open.
                return LoadProjectDefinition(locationDco,projectDco,operatingContext, false);
            }
            catch (Exception  e)
            {
                ExceptionLogger.LogException(e, "loading project [{0}] from location [{1}]", projectDco, locationDco);
                throw;
            }
        }

        public IProjectDefinition LoadProjectDefinition(LocationDco locationDco, ProjectDco projectDco, IOperatingContext operatingContext, bool isImplicit)
        {
            try
            {
                // Library loading is wrapped in a lambda so that the private load runs it only
                // after it has cleared the existing library definitions. The libraries are loaded
                // under the caller's operating context.
                return LoadProjectDefinition(locationDco, projectDco, () =>
                {
                    return _libraryDefinitionService.LoadLibraries(projectDco, operatingContext);
                }, isImplicit);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "loading project [{0}] from location [{1}]", projectDco, locationDco);
                throw;
            }
        }

        public void ReloadProject(IProjectDefinition projectDefinition, IEnumerable<LibraryDco> libraryDcos)
        {
            try
            {
                // Passes the given library DCOs on to LoadLibraries. It uses GlobalContext.Current
                // rather than a caller-supplied context and marks the load as implicit.
                ReloadProject(projectDefinition, projectDco =>
                    {
                        LoadProjectDefinition(projectDefinition.LocationDco, projectDco, () =>
                        {
                            return _libraryDefinitionService.LoadLibraries(projectDco, GlobalContext.Current, libraryDcos);
                        },true);
                    }
                );
            }
            catch (Exception  e)
            {
                ExceptionLogger.LogException(e, "reloading project [{0}]", projectDefinition);
                throw;
            }
        }

        public void ReloadProject(IProjectDefinition projectDefinition)
        {
            try
            {
                // Same reload path as the overload above, but without a library DCO list.
                ReloadProject(projectDefinition,
                              projectDco => LoadProjectDefinition(projectDefinition.LocationDco,projectDco, () => _libraryDefinitionService.LoadLibraries(projectDco,GlobalContext.Current),true)
                    );
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "reloading project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Returns warnings only, and never blocks. Zero default views gives a warning only when at
        /// least one view exists. Two or more default views give a warning naming them. Exactly one
        /// default view, or no views at all, returns an empty list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(IOperatingContext operatingContext)
        {
            try
            {
                var result = new List<ValidationResult>();
                var defaultViewCount = ViewDefinitionService.Current.RetrieveDefaultViewCount(operatingContext);
                if(defaultViewCount == 0 && ViewDefinitionService.Current.RetrieveDefinitions(operatingContext).Any())
                {
                    result.Add(ValidationResult.CreateWarning(null, "No Default View exists in the Project."));
                }
                else if(defaultViewCount > 1)
                {
                    var defaultViews = ViewDefinitionService.Current.RetrieveDefaultViewNames(operatingContext);
                    result.Add(ValidationResult.CreateWarning(null, $"Too many Default Views - {defaultViews}"));
                }
                return result;
            }
            catch (Exception  e)
            {
                ExceptionLogger.LogException(e, "error validating Project");
                throw;
            }
        }

        private IProjectDefinition LoadProjectDefinition(LocationDco locationDco, ProjectDco projectDco, Func<IEnumerable<ILibraryDefinition>> loadLibraries, bool isImplicit)
        {
            try
            {
                // A running debug session is shut down, and the debugger setting switched off,
                // before the project is replaced. This happens only once user settings have been
                // loaded.
                if(Settings.Current.UserSettings.IsLoaded && DebuggerControlService.CurrentSession != null)
                {
                    Settings.Current.UserSettings.IsDebuggerEnabled = false;
                    DebuggerControlService.Current.ShutdownDebugSessions();
                }

                ProjectLoadBeginEvent.PublishEvent(new ProjectLoadBeginEventData());
                // Current is replaced before any library is loaded, so while loading runs it holds
                // a project with no libraries. A null locationDco is allowed and skips the
                // location preparation.
                ProjectDefinition.Current = new ProjectDefinition(projectDco) { LocationDco = locationDco };
                if(locationDco != null)
                {
                    RenravelStartupStatusEvent.PublishEvent(new RenravelStartupStatusEventData("Preparing project " + projectDco.Name));
                    _projectLocationService.PrepareProjectLoad(projectDco);
                }

                Settings.Current.ResetUserSettings();

                DeploymentEnvironmentService.Current.EnsureDefaultEnvironmentConfigured();

                TagAggregationService.Current.UnregisterAll();

                // Clears the registered libraries before loadLibraries runs.
                _libraryDefinitionService.RemoveAllLibraryDefinitions();

                var referencedLibraries = new List<ILibraryDefinition>();
                var attachedLibraries = new List<ILibraryDefinition>();

                var libraryDefinitions = loadLibraries();

                // Only top-level libraries are sorted into the two lists. A child library is
                // marked read-only when its parent is referenced, but it joins neither list. A
                // top-level library listed in both ReferencedLibraryIds and AttachedLibraryIds
                // counts as referenced and read-only. One listed in neither is registered but
                // joins no list.
                foreach (var library in libraryDefinitions)
                {
                    if(library.ParentLibrary != null)
                    {
                        if(projectDco.ReferencedLibraryIds.Contains(library.ParentLibrary.Id))
                        {
                            library.IsReadOnly = true;
                        }
                    }
                    else
                    {
                        if(projectDco.ReferencedLibraryIds.Contains(library.Id))
                        {
                            library.IsReadOnly = true;
                            referencedLibraries.Add(library);
                        }
                        else if(projectDco.AttachedLibraryIds.Contains(library.Id))
                        {
                            attachedLibraries.Add(library);
                        }
                    }
                }

                ProjectDefinition.Current.ReferencedLibraries = referencedLibraries;
                ProjectDefinition.Current.AttachedLibraries = attachedLibraries;
                if(projectDco.ProjectType == ProjectType.Implementation)
                {
                    // First throws when no loaded library has the implementation id. The catch
                    // then reports the load as failed.
                    ProjectDefinition.Current.ImplementationLibrary = libraryDefinitions.First(library => library.Id == projectDco.ImplementationLibraryId);
                    var implementationLibraryChangeLog = ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Local, ProjectDefinition.Current.Context,
                                                            ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
                    // The local change history is synchronized only when a log exists and has no
                    // change sets; when no log is found, nothing is done.
                    if(implementationLibraryChangeLog != null && implementationLibraryChangeLog.OrderedChangeSets.IsNullOrEmpty())
                    {
                        ChangeHistoryService.Current.SynchronizeLocalChangeHistory(ProjectDefinition.Current.Context, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
                    }
                }
                // The success event carries the implicit flag, so listeners can tell a reload from
                // an explicit open.
                ProjectLoadedEvent.PublishEvent(new ProjectLoadedEventData(ProjectDefinition.Current, ProjectOpenedStatus.Success) { IsImplicit = isImplicit });
            }
            catch (Exception e)
            {
                // The Fail event is published before Current is cleared, so its listeners can
                // still see the partly loaded project.
                ProjectLoadedEvent.PublishEvent(new ProjectLoadedEventData(null, ProjectOpenedStatus.Fail));
                ProjectDefinition.Current = null;
                ExceptionLogger.LogException(e, "loading project [{0}] from location [{1}]", projectDco, locationDco);
                throw;

            }
            return ProjectDefinition.Current;
        }

        /// <summary>
        /// The begin event is published first. XDocument.Load then reads the local config and
        /// throws if it is missing or malformed; on any failure the end event is never published.
        /// After reloadAction, the last-update timestamp of every model service is reset for each
        /// registered library.
        /// </summary>
        private void ReloadProject(IProjectDefinition projectDefinition, Action<ProjectDco> reloadAction)
        {
            try
            {
                ProjectReloadBeginEvent.PublishEvent(new ProjectReloadBeginEventData {ProjectId = projectDefinition.Id});
                var xDocument = XDocument.Load(projectDefinition.GetLocalConfigPath());
                var updatedProject = _dao.DeserializeProjectData(xDocument);
                reloadAction(updatedProject);

                foreach(var library in _libraryDefinitionService.RetrieveLibraries())
                {
                    ModelDefinitionServicesUtil.ForAll(service => service.ResetLastUpdateTimestampForLibrary(library));
                }
                ProjectReloadEndEvent.PublishEvent(new ProjectReloadEndEventData { ProjectId = projectDefinition.Id });
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "reloading project [{0}]", projectDefinition);
                throw;
            }

        }

        /// <summary>
        /// Each entry is resolved through FindModelByFilePath. Unknown entries and query services
        /// are skipped, which is what the count comparison in Synchronize depends on.
        /// </summary>
        private void AddSynchronizedFilesToResult(IEnumerable<string> ids, List<EditedComponent> result, ComponentChangeType changeType)
        {
            foreach(var filePath in ids)
            {
                var component = ModelDefinitionServicesUtil.FindModelByFilePath(filePath);
                if(component != null)
                {
                    if(component.ModelType != ModelType.QueryService)
                    {
                        result.Add(new EditedComponent(component, changeType));
                    }
                }
            }
        }

        private IEditableComponent FindMissingQueryService(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            IEditableComponent queryService = QueryServiceDefinitionService.Current.FindById(component.Id);
            if (queryService == null)
            {
                // The placeholder builds its own entity definition from the component name and
                // library, and passes null as the last argument.
                queryService = new QueryServiceDefinition(component.Name, component.Id, new QueryServiceEntityDefinition(component.Name, libraryDefinition.LibraryDco), libraryDefinition.LibraryDco, null);
            }
            return queryService;
        }

        private IEditableComponent FindMissingDataTransfer(ILibraryDefinition libraryDefinition,EditableComponentDco component,List<EditedComponent> editableComponents)
        {
            var dataTransferDefinition = DataTransferDefinitionService.Current.FindById(component.Id);
            // A definition is rebuilt both when none is registered and when the registered one is
            // a missing model.
            if(dataTransferDefinition == null || dataTransferDefinition.IsMissingModel)
            {
                Identifier originatorId;
                var originator = DataTransferDefinitionService.Current.FindOriginator(component as ModelDefinitionDco, out originatorId);
                // When the originator is absent or missing, it is searched for among the
                // components collected so far. If it is not found there, or the match is not an
                // originator, the value from the service is kept, which may be null or missing.
                if(originator == null || originator.IsMissingModel)
                {
                    // originator is missing -> try locate on latest change
                    var editedOriginator = editableComponents.FirstOrDefault(model => Equals(model.EditableComponent.Id, originatorId));
                    if(editedOriginator != null)
                    {
                        originator = editedOriginator.EditableComponent as IDataTransferOriginatorDefinition;
                    }
                }
                dataTransferDefinition = new DataTransferDefinition(component.Name, component.Id, originator, new DataTransferEntityDefinition(component.Name, libraryDefinition.LibraryDco), libraryDefinition.LibraryDco);
            }

            return dataTransferDefinition;
        }

        private IViewElementPackDefinition FindMissingViewElementPack(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var viewElementPack = ViewElementPackDefinitionService.Current.FindById(component.Id);
            if(viewElementPack == null || viewElementPack.IsMissingModel)
            {
                // The name comes from the element-pack service, not from component.Name. The
                // entity definition is created with a null name and reuses the component id.
                viewElementPack = new ViewElementPackDefinition(ViewElementPackDefinitionService.Current.GetElementPackName((ModelDefinitionDco)component), component.Id,
                    new EntityDefinition(null, component.Id, libraryDefinition.LibraryDco),
                    libraryDefinition.LibraryDco,
                    new NamespaceInfo(component.NamespaceExtension, libraryDefinition, ModelType.ViewElementPack)
                );
            }
            return viewElementPack;
        }

        private IViewDefinition FindMissingView(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            // Only a null lookup produces a placeholder; a registered view is returned even if it
            // is missing.
            var view = ViewDefinitionService.Current.FindById(component.Id);
            if(view == null)
            {
                view = new ViewDefinition(component.Name,
                                    component.Id,
                                    new EntityDefinition(null, component.Id, libraryDefinition.LibraryDco),
                                    libraryDefinition.LibraryDco,
                                    new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType));
            }
            return view;
        }

        /// <summary>
        /// Returns the owner of the hinted process, not the process itself. Example: correction
        /// process C hints at process P, and P is in the list with owner E, so E is returned. Null
        /// is returned when P is absent, is not a process, or its owner is null or missing. This is
        /// why correction processes are added last.
        /// </summary>
        private IPropertiesProviderModelDefinition FindOwnerFromCorrectionProcess(List<EditedComponent> editedComponents, Identifier componentId)
        {
            var editedComponent = editedComponents.FirstOrDefault(model => Equals(model.EditableComponent.Id, componentId));
            if(editedComponent != null)
            {
                if(editedComponent.EditableComponent is IProcessDefinition hintedProcess)
                {
                    var owner = hintedProcess.Owner;
                    if(owner != null && !owner.IsMissingModel)
                    {
                        return owner;
                    }
                }
            }
            return null;
        }

        private IProcessDefinition FindMissingProcess(ILibraryDefinition libraryDefinition, EditableComponentDco component, List<EditedComponent> editedComponents)
        {
            // A definition is rebuilt when none is registered or the registered one is a missing
            // model. The service's owner is used when it is present and not missing.
            var process = ProcessDefinitionService.Current.FindById(component.Id);
            if(process == null || process.IsMissingModel)
            {
                Identifier processOwnerId;
                var owner = ProcessDefinitionService.Current.FindOwner(component as ModelDefinitionDco, out processOwnerId);
                if(owner == null || owner.IsMissingModel)
                {
                    // owner is missing -> hierarchical processes maintain owner in dependencies
                    if(ProcessDefinitionService.Current.IsCorrectionProcess(component as ModelDefinitionDco, out Identifier missingOwnerId))
                    {
                        owner = FindOwnerFromCorrectionProcess(editedComponents, missingOwnerId);
                    }
                    else
                    {
                        // owner is missing -> try locate on latest change
                        var editedOwner = editedComponents.FirstOrDefault(model => Equals(model.EditableComponent.Id, processOwnerId));
                        if(editedOwner != null)
                        {
                            owner = editedOwner.EditableComponent as IPropertiesProviderModelDefinition;
                        }
                    }
                }

                process = new ProcessDefinition(component.Name, component.Id, libraryDefinition.LibraryDco, owner);
            }
            return process;
        }

        private IEntityDefinition FindMissingEntity(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var entity = EntityDefinitionService.Current.FindById(component.Id);
            // Rebuilt when none is registered or the registered entity has a missing dependency.
            // An extended entity keeps its last known name; otherwise, including when nothing is
            // registered, the name is read from the component's model data.
            if(entity == null || entity.HasMissingDependency)
            {
                var extendedEntity = entity as IExtendedEntityDefinition;
                entity = new EntityDefinition(extendedEntity != null ? extendedEntity.LastKnownName : EntityDefinitionService.Current.GetEntityName((ModelDefinitionDco)component),
                    component.Id,
                    component.Library,
                    new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType));
            }
            return entity;
        }

        private IGrpcServiceReferenceDefinition FindMissingGrpcServiceReference(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            // Reference helpers place the placeholder in the component's own library, with a
            // namespace derived from the passed library definition.
            var grpcServiceReference = GrpcServiceReferenceDefinitionService.Current.FindById(component.Id);
            if(grpcServiceReference == null)
            {
                grpcServiceReference = new GrpcServiceReferenceDefinition(component.Name, component.Id, component.Library, new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType));
            }
            return grpcServiceReference;
        }

        private ISoapServiceReferenceDefinition FindMissingSoapServiceReference(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var soapServiceReference = SoapServiceReferenceDefinitionService.Current.FindById(component.Id);
            if(soapServiceReference == null)
            {
                soapServiceReference = new SoapServiceReferenceDefinition(component.Name, component.Id, component.Library, new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType));
            }
            return soapServiceReference;
        }

        private IRestServiceReferenceDefinition FindMissingRestServiceReference(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var restServiceReference = RestServiceReferenceDefinitionService.Current.FindById(component.Id);
            if(restServiceReference == null)
            {
                restServiceReference = new RestServiceReferenceDefinition(component.Name, component.Id, component.Library, new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType));
            }
            return restServiceReference;
        }

        private IExternalProcessDefinition FindMissingExternalProcess(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            var externalProcess = ExternalProcessDefinitionService.Current.FindById(component.Id);
            if (externalProcess == null)
            {
                // This placeholder has no namespace info, unlike the reference placeholders.
                externalProcess = new ExternalProcessDefinition(component.Name, component.Id, component.Library);
            }
            return externalProcess;
        }

        private IEditableComponent FindMissingExternalReference(ILibraryDefinition libraryDefinition, EditableComponentDco component)
        {
            // Despite the variable name, this holds an external reference definition; only a null
            // lookup produces a placeholder.
            IEditableComponent process = ExternalReferenceDefinitionService.Current.FindById(component.Id);
            if (process == null)
            {
                process = new ExternalReferenceDefinition(component.Name, component.Id, component.Library, new NamespaceInfo(component.NamespaceExtension, libraryDefinition, component.ModelType));
            }
            return process;
        }

    }
}
