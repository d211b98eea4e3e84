/*
 * Records which edited components a synchronization touched, and reads that record back.
 * LogSynchronization turns each EditedComponent into a SynchronizedFileDco holding its id, display
 * name, persistence path, model type, change-type name, a component-type description and a
 * location. It gathers these into a SynchronizedFileCollection stamped with the last sync time and
 * the non-model flag, serializes it through the detail DAO and saves it to LogPath.
 * LoadSynchronizedFiles reads from the same LogPath, which is worked out from the current project
 * on every access. Each public method logs any exception with a context phrase and then rethrows
 * it.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Enumeration;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Taxonomy;
using MiriRa.WebService;
using MiriRa.CorrectionProcess;

namespace MiriRa.Project
{
    /// <summary>
    /// Service to manage functionality related to logging synchronization details.
    /// </summary>
    [AutoLoadedService]
    public class SynchronizationLoggingService : ISynchronizationLoggingService
    {
        #region Private Fields...

        /// <summary>
        /// Supplied through the constructor and used only to work out the synchronization log path
        /// for the current project.
        /// </summary>
        private readonly IFileSystemPathDao _fileSystemPathDao;
        /// <summary>
        /// Not readonly because the SynchronizationDetailDao property creates it from the service
        /// factory on first access and keeps that instance for later calls.
        /// </summary>
        private ISynchronizationDetailDao _synchronizationDetailDao;

        #endregion

        #region Public Properties...

        /// <summary>
        /// Gets the synchronization logging service.
        /// </summary>
        /// <value>The synchronization logging service.</value>
        public static ISynchronizationLoggingService Current => ServiceFactory.Current.GetSingleton<ISynchronizationLoggingService>();

        #region LogPath

        /// <summary>
        /// Gets the LogPath of the SynchronizationLoggingService.
        /// </summary>
        /// <value>The LogPath.</value>
        public string LogPath => _fileSystemPathDao.GetSynchronizationLogPath(ProjectDefinition.Current.ProjectDco);

        #endregion // LogPath

        #region SynchronizationDetailDao

        /// <summary>
        /// Gets the SynchronizationDetailDao of the SynchronizationLoggingService.
        /// </summary>
        /// <value>The SynchronizationDetailDao.</value>
        private ISynchronizationDetailDao SynchronizationDetailDao => _synchronizationDetailDao ?? (_synchronizationDetailDao = ServiceFactory.Current.Create<ISynchronizationDetailDao>());

        #endregion // SynchronizationDetailDao

        #endregion

        #region Constructors...

        /// <summary>
        /// Initializes a new instance of the &lt;see cref="SynchronizationLoggingService" /&gt; class.
        /// </summary>
        /// <param name="fileSystemPathDao">The file system path dao.</param>
        public SynchronizationLoggingService(IFileSystemPathDao fileSystemPathDao)
        {
            // Only the path DAO is stored here; the detail DAO is fetched lazily, so building this
            // service does not need one to exist yet.
            _fileSystemPathDao = fileSystemPathDao;
        }

        #endregion

        #region Public Methods...

        /// <summary>
        /// logs synchronization details for specified editable component.
        /// </summary>
        /// <param name="editedComponents">The edited components.</param>
        /// <param name="lastSyncTimeStamp">The last sync time stamp.</param>
        /// <param name="nonModelFilesAffected">Were there non-model files affected (i.e. content items) during synchronization?</param>
        public SynchronizedFileCollection LogSynchronization(IEnumerable<EditedComponent> editedComponents, DateTime lastSyncTimeStamp, bool nonModelFilesAffected)
        {
            // A failure while building entries or while saving is logged, and then `throw;`
            // rethrows it with its original stack trace.
            try
            {
                var synchronizedFiles = new SynchronizedFileCollection(lastSyncTimeStamp, nonModelFilesAffected);

                // An empty sequence still gives a collection with no entries, and that collection
                // is serialized and saved, replacing nothing else in this method.
                foreach (var editedComponent in editedComponents)
                {
                    // Every component must implement INamespaceProvider, or the cast throws;
                    // because the save comes after the loop, a throw here means no save is
                    // attempted.
                    var synchronizedFile = new SynchronizedFileDco()
                                           {
                                               Id = editedComponent.EditableComponent.Id,
                                               Name = ((INamespaceProvider)editedComponent.EditableComponent).DisplayName,
                                               FilePath = editedComponent.EditableComponent.PersistencePathDetails.GetPersistencePath(),
                                               ModelType = editedComponent.EditableComponent.ModelType,
                                               ChangeTypeDescription = EnumFriendlyNameRetriever.RetrieveFriendlyName(editedComponent.ChangeType),
                                               ComponentTypeDescription = GetComponentTypeDescription(editedComponent.EditableComponent),
                                               Location = GetLocation(editedComponent.EditableComponent)
                                           };

                    synchronizedFiles.Add(synchronizedFile);
                }

                // Saving runs only once every entry has been built, so the log is written in one
                // step from the complete collection.
                SynchronizationDetailDao.SerializeSynchronizationData(synchronizedFiles).Save(LogPath);

                return synchronizedFiles;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "logging synchronization details");
                throw;
            }
        }

        /// <summary>
        /// Loads the synchronized files.
        /// </summary>
        public SynchronizedFileCollection LoadSynchronizedFiles()
        {
            try
            {
                // LogPath is evaluated now, so this reads the log of whichever project is current
                // at call time.
                return SynchronizationDetailDao.LoadSynchronizationData(LogPath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "loading synchronized files");
                throw;
            }
        }

        /// <summary>
        /// Gets the type of the component.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        public static string GetComponentTypeDescription(IEditableComponent editableComponent)
        {
            // Special cases are checked before the model-type switch, so they take priority: a
            // component whose ComponentType is Resource and whose ModelType is Form returns
            // "Resource", not the friendly name of Form.
            try
            {
                //Figured this is specific enough that it should not be a part of the component itself..
                if (IsSpecialCaseCase(editableComponent, out var specialCaseDesc))
                {
                    return specialCaseDesc;
                }

                // Only the listed model types map to their friendly enum name; any other type
                // returns null, and its logged entry then has no component-type description.
                switch (editableComponent.ModelType)
                {
                    case ModelType.Event:
                    case ModelType.ActorType:
                    case ModelType.Acl:
                    case ModelType.WorkflowDefinition:
                    case ModelType.AccessRule:
                    case ModelType.ProcessMap:
                    case ModelType.Interface:
                    case ModelType.Typeform:
                    case ModelType.TreeMap:
                    case ModelType.MatrixMap:
                    case ModelType.DiagramMap:
                    case ModelType.FormDevice:
                    case ModelType.Report:
                    case ModelType.AuditPolicy:
                    case ModelType.Form:
                        return EnumFriendlyNameRetriever.RetrieveFriendlyName(editableComponent.ModelType);
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, $"getting component type description");
                throw;
            }
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        public static string GetLocation(IEditableComponent editableComponent)
        {
            try
            {
                // The project type decides the strategy: portal configuration projects locate
                // content by namespace, and all other project types locate components by owner,
                // category or project name.
                return ProjectDefinition.Current.ProjectType == ProjectType.PortalConfiguration
                           ? GetPortalConfigurationComponentLocation(editableComponent)
                           : GetBusinessApplicationComponentLocation(editableComponent);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, $"getting component location");
                throw;
            }
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Determines whether this instance is special case case the specified editable component (e.g. language, compatibility), etc.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        /// <param name="specialCaseDesc">The special case desc.</param>
        /// <returns></returns>
        private static bool IsSpecialCaseCase(IEditableComponent editableComponent, out string specialCaseDesc)
        {
            // Set to null first so the out parameter has a value on the false path.
            specialCaseDesc = null;

            // The checks run in a fixed order and the first match wins; for example, a
            // CategoryIcon whose ComponentType is Resource gets "Resource", because that check
            // comes before the CategoryIcon check.
            if (editableComponent.ModelType == ModelType.Language)
            {
                specialCaseDesc = "Language";
                return true;
            }

            if (editableComponent.ModelType == ModelType.ViewElementCompatibility)
            {
                specialCaseDesc = "Compatibility";
                return true;
            }

            if (editableComponent.ComponentType == ComponentType.Resource)
            {
                specialCaseDesc = "Resource";
                return true;
            }

            if (editableComponent is IEnumerationEntityDefinition)
            {
                specialCaseDesc = "Enumeration";
                return true;
            }

            if (editableComponent is IExternalReferenceResource)
            {
                specialCaseDesc = "Reference Resource";
                return true;
            }

            if (editableComponent is IServiceAddress)
            {
                specialCaseDesc = "Service Reference Resource";
                return true;
            }

            if (editableComponent is ICorrectionProcessDefinition correctionProcessDefinition)
            {
                // Convert.ToString turns the CorrectionType value into text, so a correction
                // process with a type named Manual is described as "Event - Manual".
                specialCaseDesc = $"Event - {Convert.ToString(correctionProcessDefinition.CorrectionType)}";
                return true;
            }

            if (editableComponent is CategoryIcon categoryIcon)
            {
                // A hover icon gives "Category Icon - Hover" and any other icon gives "Category
                // Icon - Default"; the location logic uses the same two words.
                specialCaseDesc = $"Category Icon - {(categoryIcon.IsHover ? "Hover" : "Default")}";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the portal configuration component location.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        private static string GetPortalConfigurationComponentLocation(IEditableComponent editableComponent)
        {
            // Content components in a portal configuration are located by their namespace, so they
            // must also implement INamespaceProvider.
            if (editableComponent.ComponentType == ComponentType.Content)
            {
                return Convert.ToString(((INamespaceProvider)editableComponent).Namespace);
            }

            // In a portal configuration, a category icon's location is its hover state and not a
            // path.
            if (editableComponent is CategoryIcon categoryIcon)
            {
                return categoryIcon.IsHover ? "Hover" : "Default";
            }

            // Any other portal configuration component has no location, so its entry records null.
            return null;
        }

        /// <summary>
        /// Gets the business application component location.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        private static string GetBusinessApplicationComponentLocation(IEditableComponent editableComponent)
        {
            // A process definition is located by its owner's display name, so the owner must
            // implement INamespaceProvider; this check comes before the model-type switch.
            if (editableComponent is IProcessDefinition processDefinition)
            {
                return ((INamespaceProvider)processDefinition.Owner).DisplayName;
            }

            switch (editableComponent.ModelType)
            {
                case ModelType.Form:
                case ModelType.FormDevice:
                case ModelType.Report:
                case ModelType.Typeform:
                case ModelType.TreeMap:
                case ModelType.MatrixMap:
                case ModelType.DiagramMap:
                case ModelType.ProcessMap:
                case ModelType.Interface:
                    // The as-cast gives a null category for components that do not implement
                    // IModelDefinition, so those fall through to the project name instead of
                    // throwing.
                    var category = (editableComponent as IModelDefinition)?.Category;

                    if (category != null)
                    {
                        // A categorized model, such as a Form filed under a category, reports that
                        // category's tag name as its location.
                        return category.TagName;
                    }

                    // Breaking out of the switch without a category leads to the project-name
                    // fallback below.
                    break;
            }

            // This is the default location for everything else, for example an Event, or a Report
            // with no category, which both report the current project's name.
            return ProjectDefinition.Current.Name;
        }

        #endregion
    }
}
