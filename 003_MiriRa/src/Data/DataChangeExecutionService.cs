/*
 * Builds and applies database changes for the current project's modelled data, either by
 * regenerating the whole database or by adding rows for the change sets recorded since the last
 * publish. UpdateDatabase is the entry point and calls SetupMigration first, because every later
 * step uses the shared _migration instance and the connection, project and locale settings it
 * loads. Rows come from entity definitions and data entry changes. Each is resolved to its target
 * table and turned into an EntityRow with an insert, update, delete or no-op operation. The
 * publish change log records which change set each entity was last published from, and it decides
 * which changes the next incremental run picks up.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.LocalAuthorizationService.Api;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Configuration;
using MiriRa.Deployment;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.Utility;
using MiriRa.View;
using VelroLor.DataMaintenance;
using VelroLor.DataMaintenance.Database;
using VelroLor.DataMaintenance.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Data
{
   [AutoLoadedService]
   public class DataChangeExecutionService : IDataChangeExecutionService
   {
      /// <summary>
      /// Created on the first SetupMigration call and reused after that; every property is set
      /// again on each setup, so values from an earlier run don't carry over.
      /// </summary>
      private Migration _migration;

      /// <summary>
      /// Returns the singleton held by the service factory rather than building a new instance.
      /// </summary>
      public static IDataChangeExecutionService Current
      {
         get
         {
            return ServiceFactory.Current.GetSingleton<IDataChangeExecutionService>();
         }
      }

      /// <summary>
      /// Regeneration rebuilds the schema from the last project build and adds every data row
      /// again. The other path advances the deployment version once for schema changes and then
      /// once more for each change set that produces rows. Both paths end by storing the default
      /// environment's id and raising a Complete event. Any failure raises an error event, is
      /// logged with the project name and is rethrown.
      /// </summary>
      public void UpdateDatabase(bool regenerateDatabase, IOperatingContext operatingContext, bool optimizeDatabase)
      {
         try
         {
            // Must run before any migration call, since it fills in the connection details, entity
            // source and client ids that the migration uses.
            SetupMigration();

            // The same log instance is changed by GetUpgradeRows or GetUpdateRows and then
            // persisted, so the rows and the log stay in step.
            PublishChangeLog publishChangeLog = ChangeHistoryService.Current.RetrievePublishChangeLog();
            if (regenerateDatabase)
            {
               // recreates the data structure and reinstates the data.
               _migration.CreateDatabase(GetLastBuildPath(), optimizeDatabase);

               // GetUpgradeRows clears the log and then records every entity again, so the log is
               // only persisted when there are rows to add.
               IEnumerable<EntityRow> upgradeDataEntries = GetUpgradeRows(operatingContext, publishChangeLog);
               if (upgradeDataEntries.IsNotEmpty())
               {
                  // The rows are queued on the migration first, and the parameterless
                  // CreateDatabase call then writes them.
                  _migration.AddEntityUpdate(upgradeDataEntries);
                  _migration.CreateDatabase(); // create tables and add data

                  ChangeHistoryService.Current.Persist(publishChangeLog);
               }
            }
            else
            {
               // add the new table structures defined by the user, to the database
               _migration.UpdateDatabase(_migration.GetCurrentDeploymentVersion() + 1, GetLastBuildPath(), optimizeDatabase);

               // Keys are change set indexes. The out dictionary holds, under the same keys, the
               // snapshot of the log taken after each set.
               Dictionary<int, List<EntityRow>> upgradeOperationsBySetIndex = GetUpdateRows(operatingContext, publishChangeLog, out Dictionary<int, PublishChangeLog> publishChangeLogsBySetIndex);
               if (upgradeOperationsBySetIndex.IsNotEmpty())
               {
                  // Each change set is applied as its own deployment version and the log as it
                  // stood after that set is saved after each one, so a failure part way leaves
                  // only the earlier sets recorded as published.
                  foreach (KeyValuePair<int, List<EntityRow>> changeSetData in upgradeOperationsBySetIndex)
                  {
                     // add data as necessary
                     _migration.AddEntityUpdate(changeSetData.Value);
                     // Each pass moves the deployment version up by one, so N change sets with
                     // rows raise the version by N past the schema update above.
                     _migration.UpdateDatabase(_migration.GetCurrentDeploymentVersion() + 1);
                     ChangeHistoryService.Current.Persist(publishChangeLogsBySetIndex[changeSetData.Key]);
                  }

                  // With every set applied, the whole log is saved, including sets that gave no rows.
                  ChangeHistoryService.Current.Persist(publishChangeLog);
               }
            }

            // Records which environment the database was last generated for.
            var environment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
            Settings.Current.UserSettings.SetLastGeneratedDatabaseEnvironmentId(environment.Id);

            RaisePublishChangeErrorEvent(DatabaseUpdateStatus.Complete, "Completed database update.");
         }
         catch (DataLossException exception)
         {
            RaisePublishChangeErrorEvent(DatabaseUpdateStatus.DataLossError, "Database update failed because it would result in data loss.");

            ExceptionLogger.LogException(
               exception,
               string.Format("updating the database for project [{0}] because it would result in data loss",
               ProjectDefinition.Current.Name));
            throw;
         }
         catch (Exception exception)
         {
            RaisePublishChangeErrorEvent(DatabaseUpdateStatus.Error, "Database update failed.");

            ExceptionLogger.LogException(exception, string.Format("updating the database for project [{0}]", ProjectDefinition.Current.Name));
            throw;
         }
      }

      /// <summary>
      /// For each definition, gathers its own data entries plus the entries built from its events
      /// and from its enumeration entries, in that order. User entries are skipped when the list is
      /// empty, while the generated entries are always added.
      /// </summary>
      private static IList<DataEntry> ExtractAllDataEntries(List<IEntityDefinition> refinedEntityDefinitions)
      {
         List<DataEntry> dataEntries = new List<DataEntry>();

         foreach (IEntityDefinition entityDefinition in refinedEntityDefinitions)
         {
            if (entityDefinition.DataEntries.IsNotEmpty())
            {
               dataEntries.AddRange(entityDefinition.DataEntries);
            }

            // add entries created by persisted events that are internally defined
            dataEntries.AddRange(EntityDefinitionService.Current.CreateDataEntriesFromEvents(entityDefinition));

            // add entries created by enumeration entries
            dataEntries.AddRange(EntityDefinitionService.Current.CreateDataEntriesFromEnumerations(entityDefinition));
         }

         return dataEntries;
      }

      /// <summary>
      /// Finds the property that the value belongs to by id. Simple properties give their data
      /// type, and child properties give the type looked up by their type id. A list type is
      /// unwrapped one level to its inner type, so a list of currency is treated as currency.
      /// Returns null when no simple or child property matches.
      /// </summary>
      private static ITypeDefinition GetPropertyType(IEntityDefinition entityDefinition, DataValue dataValue)
      {
         EntityDefinitionProperty currentProperty = entityDefinition.Properties.FirstOrDefault(property => property.Id == dataValue.PropertyId);

         ITypeDefinition propertyType = null;
         SimpleEntityDefinitionProperty simpleProperty = currentProperty as SimpleEntityDefinitionProperty;
         if (simpleProperty != null)
         {
            propertyType = simpleProperty.DataType;
            if (propertyType.Classification.HasFlag(TypeDefinitionClassification.List))
            {
               propertyType = propertyType.InnerTypeDefinition;
            }
         }
         else
         {
            ChildEntityDefinitionProperty childProperty = currentProperty as ChildEntityDefinitionProperty;
            if (childProperty != null)
            {
               propertyType = TypeDefinitionService.Current.FindById(childProperty.PropertyTypeId);
               if (propertyType.Classification.HasFlag(TypeDefinitionClassification.List))
               {
                  propertyType = propertyType.InnerTypeDefinition;
               }
            }
         }

         return propertyType;
      }

      /// <summary>
      /// Returns the text of the last entity IL build for the project's database path, or an empty
      /// string when no build path is found.
      /// </summary>
      private static string GetCurrentEntitySourceCode()
      {
         string result = string.Empty;
         string currentBuildPath = FileSystemPathService.Current.GetLastEntityILBuildPath(ProjectDefinition.Current.GetDatabasePath());
         if (currentBuildPath.IsNotEmpty())
         {
            result = FileSystemAccessService.Current.ReadAllText(currentBuildPath);
         }

         return result;
      }

      /// <summary>
      /// Picks the change set an entity counts as published from.
      /// </summary>
      private static Identifier RetrieveChangesetIdForEntity(IOperatingContext operatingContext, IEntityDefinition entityDefinition)
      {
         Identifier result = null;

         List<Identifier> viewRelatedIds = new List<Identifier>
         {
            SystemIdentifiers.ViewAuthorizationId,
            SystemIdentifiers.ViewElementAuthorizationId,
            SystemIdentifiers.ViewBehaviorAuthorizationId
         };

         // The root is the last definition in the ancestor graph that shares the entity's name,
         // which may be the entity itself.
         IEntityDefinition rootEntityDefinition = EntityDefinitionService
            .Current
            .FindAncestorGraph(entityDefinition)
            .LastOrDefault(currentEntityDefinition => currentEntityDefinition.Name == entityDefinition.Name);
         // Entities with no target change set, and entities whose root is one of the three view
         // authorization definitions, fall back to the local change log's last model change set.
         // The result is null when that log has no last change set.
         if (entityDefinition.TargetChangeSetId == null || rootEntityDefinition != null && viewRelatedIds.Contains(rootEntityDefinition.Id))
         {
            IChangeLog localChangeLog = ChangeHistoryService.Current.FindByChangeHistoryType(
               ChangeLogType.Local,
               operatingContext,
               ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
            if (localChangeLog.LastModelChangeSet != null)
            {
               result = localChangeLog.LastModelChangeSet.Id;
            }
         }
         else
         {
            result = entityDefinition.TargetChangeSetId;
         }

         return result;
      }

      /// <summary>
      /// Configures the migration with the project settings and the default deployment environment
      /// </summary>
      private void SetupMigration()
      {
         string lastEnumeratedLanguageClientId = string.Empty;
         // The language client id is the id of the locale provider's enumeration entry whose
         // locale value equals the project's default locale. It stays empty if the entity or the
         // entry is missing.
         IEnumerationEntityDefinition languageEntityDefinition =
            EntityDefinitionService.Current.FindMostDerivedEntity(Settings.Current.LocaleProviderEntityName, ProjectDefinition.Current.Context) as
               IEnumerationEntityDefinition;
         if (languageEntityDefinition != null)
         {
            EnumerationEntry defaultLanguageEntry = languageEntityDefinition.EnumerationEntries.FirstOrDefault(
               entry => ProjectDefinition.Current.DisplaySettings.DefaultLocale == entry.DataValues[Settings.Current.LocaleProviderEntityPropertyName]);
            if (defaultLanguageEntry != null)
            {
               lastEnumeratedLanguageClientId = defaultLanguageEntry.Id.Value;
            }
         }

         string lastEnumeratedThemeClientId = string.Empty;
         IEnumerationEntityDefinition themeEntityDefinition = EntityDefinitionService.Current.FindMostDerivedEntity(Settings.Current.ThemeProviderEntityName, ProjectDefinition.Current.Context) as
            IEnumerationEntityDefinition;
         if (themeEntityDefinition != null)
         {
            // The theme match ignores case, while the locale match above uses equality.
            EnumerationEntry defaultThemeEntry = themeEntityDefinition.EnumerationEntries.FirstOrDefault(
               entry => string.Equals(ProjectDefinition.Current.DisplaySettings.DefaultTheme, entry.DataValues[Settings.Current.ThemeProviderEntityPropertyName], StringComparison.OrdinalIgnoreCase));
            if (defaultThemeEntry != null)
            {
               lastEnumeratedThemeClientId = defaultThemeEntry.Id.Value;
            }
         }

         Renravel.Common.Configuration.DeploymentEnvironment defaultDeploymentEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
         string encryptedDatabasePassword = string.Empty;
         string databaseName = string.Empty;
         string databaseServerName = string.Empty;
         string databaseUserName = string.Empty;
         bool windowsAuthentication = false;
         Renravel.Common.Configuration.DeploymentType? deploymentType = null;
         if (defaultDeploymentEnvironment != null)
         {
            // The decryption key is the configured default key followed by the project id's value,
            // so passwords are bound to the project they were stored for.
            string key = string.Format("{0}{1}", Settings.Current.DefaultKey, ProjectDefinition.Current.Id.Value);

            if (defaultDeploymentEnvironment.EncryptedDatabasePassword.IsNotEmpty())
            {
               // Despite its name, the variable holds the decrypted password, and that is what is
               // handed to the migration.
               encryptedDatabasePassword = Renravel.Common.Encryption.EncryptionUtil.Decrypt(defaultDeploymentEnvironment.EncryptedDatabasePassword, key);
            }
            databaseName = defaultDeploymentEnvironment.DatabaseName;
            databaseServerName = defaultDeploymentEnvironment.DatabaseServerName;
            databaseUserName = defaultDeploymentEnvironment.DatabaseUserName;
            // Windows authentication is used only for the Windows authentication type. Any other
            // type, or a missing environment, leaves it false.
            windowsAuthentication = defaultDeploymentEnvironment.DatabaseAuthenticationType == Renravel.Common.Configuration.DatabaseAuthenticationType.Windows;
            deploymentType = defaultDeploymentEnvironment.DeploymentType;
         }

         if (_migration == null)
         {
            _migration = new Migration(DataFileControlService.Current);
         }
         _migration.DatabaseCommandTimeout = null;
         _migration.DatabaseName = databaseName;
         _migration.DatabasePassword = encryptedDatabasePassword;
         _migration.DatabaseServerName = databaseServerName;
         _migration.DatabaseUserId = databaseUserName;
         _migration.WindowsAuthentication = windowsAuthentication;
         _migration.EntityIl = GetCurrentEntitySourceCode();
         _migration.HasSecurity = ProjectDefinition.Current.UsesAuthorization;
         _migration.LanguageClientId = lastEnumeratedLanguageClientId;
         _migration.ProjectName = ProjectDefinition.Current.Name;
         _migration.ProvidedQualifiedNames = ProjectDefinition.Current.GetRenravelProvidedQualifiedNames(ProjectDefinition.Current.BuildContext);
         _migration.ThemeClientId = lastEnumeratedThemeClientId;
         // Only an environment explicitly typed Test maps to Test. Every other type, and a null
         // environment, maps to Production.
         _migration.DeploymentType = (deploymentType == Renravel.Common.Configuration.DeploymentType.Test) ? DeploymentType.Test : DeploymentType.Production;

      }

      /// <summary>
      /// Maps the entity and namespace names plus the country code to a table name and asks the
      /// migration for the table. Failures are logged with the entity and project names and
      /// rethrown.
      /// </summary>
      private EntityTable CreateEntityTable(string entityName, string entityNamespaceName, string countryCode)
      {
         try
         {
            TableName tableName = TableName.FromEntityName(entityNamespaceName, entityName, countryCode);
            return _migration.CreateEntityTable(tableName);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, string.Format("retrieving table named [{0}] for project [{1}] from database", entityName, ProjectDefinition.Current.Name));
            throw;
         }
      }

      /// <summary>
      /// Builds the full set of rows for a regenerated database and rewrites the publish log so
      /// that every current entity is marked with its change set.
      /// </summary>
      private IList<EntityRow> GetUpgradeRows(IOperatingContext operatingContext, PublishChangeLog publishChangeLog)
      {
         // clear current published change log information
         publishChangeLog.ClearLog();

         // Get all entity definitions, the data for these entities will be added to the database. 
         List<IEntityDefinition> refinedEntityDefinitions = EntityDefinitionService.Current.RetrieveDefinitions(operatingContext).ToList();

         // check for authorization elements that need to be added
         if (ProjectDefinition.Current.UsesAuthorization)
         {
            // A placeholder "(All)" view is added so that authorization entities are also created
            // for the all-views case.
            List<IViewDefinition> allView = ViewDefinitionService.Current.RetrieveDefinitions(operatingContext).ToList();
            allView.Add(new ViewDefinition("(All)", SystemIdentifiers.ViewAuthorizationAllViewPlaceholderId, new EntityDefinition(null, SystemIdentifiers.ViewAuthorizationAllViewPlaceholderId, ProjectDefinition.Current.ImplementationLibrary.LibraryDco, null), ProjectDefinition.Current.ImplementationLibrary.LibraryDco, null));
            List<IEntityDefinition> authorizations = new List<IEntityDefinition>();

            foreach (var viewDefinition in allView)
            {
               // The list built so far is passed back in on each call and replaced by the result,
               // so the authorizations accumulate across all views.
               authorizations = ViewSecurityService
                  .Current
                  .CreateViewAuthentication(null, viewDefinition, null, authorizations, null, operatingContext)
                  .ToList();
            }

            foreach (IEntityDefinition authorization in authorizations)
            {
               // An authorization with the same id as an existing definition replaces it in place,
               // so the list never holds two definitions with one id. Otherwise the authorization
               // is appended.
               IEntityDefinition ementityDefinition = refinedEntityDefinitions.FirstOrDefault(entity => entity.Id == authorization.Id);
               if (ementityDefinition != null)
               {
                  int index = refinedEntityDefinitions.IndexOf(ementityDefinition);
                  refinedEntityDefinitions[index] = authorization;
               }
               else
               {
                  refinedEntityDefinitions.Add(authorization);
               }
            }
         }

         foreach (IEntityDefinition refinedEntityDefinition in refinedEntityDefinitions)
         {
            Identifier changeSetId = RetrieveChangesetIdForEntity(operatingContext, refinedEntityDefinition);

            // The indexer overwrites any earlier entry, so each entity id holds one change set id.
            publishChangeLog.PublishedEntities[refinedEntityDefinition.Id] = changeSetId;
         }

         return GetFullDatabaseRowsFromDataEntries(ExtractAllDataEntries(refinedEntityDefinitions));
      }

      /// <summary>
      /// Converts each entry in order, so there is one row per data entry and no merging.
      /// </summary>
      private IList<EntityRow> GetFullDatabaseRowsFromDataEntries(IEnumerable<DataEntry> dataEntries)
      {
         List<EntityRow> entityRows = new List<EntityRow>();

         foreach (DataEntry dataEntry in dataEntries)
         {
            entityRows.Add(GetDatabaseRowFromDataEntry(dataEntry));
         }

         return entityRows;
      }

      /// <summary>
      /// Collects rows for the change sets not yet reflected in the database, keyed by change set
      /// index.
      /// </summary>
      private Dictionary<int, List<EntityRow>> GetUpdateRows(IOperatingContext operatingContext, PublishChangeLog publishChangeLog, out Dictionary<int, PublishChangeLog> publishChangeLogsBySetIndex)
      {
         Dictionary<int, List<EntityRow>> entityRowsByChangeSetIndex = new Dictionary<int, List<EntityRow>>();
         publishChangeLogsBySetIndex = new Dictionary<int, PublishChangeLog>();

         IChangeLog changeLog = ChangeHistoryService.Current.FindByChangeHistoryType(
            ChangeLogType.Local,
            operatingContext,
            ProjectDefinition.Current.ImplementationLibrary.LibraryDco);

         // Set to the index of the first change set, in OrderedChangeSets order, that the log
         // marks as published. It stays -1 when none is published, so every change set passes the
         // filter below.
         int lastPublishedChangeSetIndex = -1;
         foreach (ModelChangeSet modelChangeSet in changeLog.OrderedChangeSets)
         {
            if (publishChangeLog.IsModelChangeSetPublished(modelChangeSet.Id))
            {
               lastPublishedChangeSetIndex = modelChangeSet.ChangeSetIndex;
               break;
            }
         }

         // The filter is inclusive, so the last published set itself is revisited. The per-entity
         // checks below drop changes that were already published.
         ModelChangeSet[] changesetsToBeAdded = changeLog.OrderedChangeSets.Where(changeSet => changeSet.ChangeSetIndex >= lastPublishedChangeSetIndex).ToArray();
         foreach (ModelChangeSet modelChangeSet in changesetsToBeAdded)
         {
            List<OperableDataEntry> operableDataEntries = new List<OperableDataEntry>();
            List<EntityRow> entityRowsMarkedForDeletion = new List<EntityRow>();

            foreach (EntityChange entityChange in modelChangeSet.EntityChanges)
            {
               IEntityDefinition entityDefinition = EntityDefinitionService.Current.FindById(entityChange.Id);
               if (entityDefinition != null)
               {
                  ModelChangeSet publishedChangeSet = null;
                  // The entity's published index is the index of the change set recorded for it in
                  // the log, or -1 when it is unpublished or its change set is no longer in the
                  // log.
                  if (publishChangeLog.IsEntityPublished(entityChange.Id))
                  {
                     publishedChangeSet = changeLog.OrderedChangeSets.FirstOrDefault(changeSet => changeSet.Id == publishChangeLog.PublishedEntities[entityChange.Id]);
                  }

                  int publishedChangeSetIndex = (publishedChangeSet != null) ? publishedChangeSet.ChangeSetIndex : -1;
                  Identifier entityChangeSetIndex = RetrieveChangesetIdForEntity(operatingContext, entityDefinition);

                  ModelChangeSet entityCurrentChangeSet =
                     changeLog.OrderedChangeSets.FirstOrDefault(changeSet => changeSet.Id == entityChangeSetIndex);

                  int entityCurrentChangeSetIndex = (entityCurrentChangeSet != null) ? entityCurrentChangeSet.ChangeSetIndex : -1;

                  // the change set in which the entity definition has been changed
                  bool isChangeSetInChangeRange =
                     ((modelChangeSet.ChangeType
                        == ChangeType.Undo &&
                        modelChangeSet.ChangeSetIndex
                        > publishedChangeSetIndex) ||
                        (entityCurrentChangeSetIndex >=
                           modelChangeSet.ChangeSetIndex
                        &&
                           modelChangeSet.ChangeSetIndex >
                           publishedChangeSetIndex &&
                           entityCurrentChangeSetIndex > publishedChangeSetIndex));
                  if (isChangeSetInChangeRange)
                  {
                     // The default column list holds the ids of the definition's simple and child
                     // properties.
                     List<Identifier> legacyColumnNames = entityDefinition.Properties.SimpleProperties
                        .Union<EntityDefinitionProperty>(entityDefinition.Properties.ChildEntityProperties).Select(property => property.Id).ToList();
                     // Rows for the changes target the replacement entity's table, while the
                     // values are still read against the original definition.
                     IEntityDefinition refinedEntityDefinition = TranslationModelManagementService.Current.FindReplacementEntity(entityDefinition, ProjectDefinition.Current.Context);
                     IList<OperableDataEntry> operations = GetDataEntriesFromEntityChange(entityChange, entityDefinition, legacyColumnNames);

                     operableDataEntries.AddRange(operations);

                     EntityTable entityTable = CreateEntityTable(
                        refinedEntityDefinition.Name,
                        refinedEntityDefinition.Namespace.Name,
                        refinedEntityDefinition.LibraryDefinition.LocalizationCountryCode);
                     // Delete rows carry only the entry id and the delete operation, with no
                     // column values.
                     foreach (
                        DataEntryChange deleteChange in
                        entityChange.DataEntryChanges.Where(change => change.ChangeType == ChangeType.Delete))
                     {
                        EntityRow row = entityTable.NewRow(deleteChange.Id.Value);
                        row.Operation = RowOperation.Delete;
                        entityRowsMarkedForDeletion.Add(row);
                     }

                     // The log is updated while looping, so the snapshot taken below for this set
                     // includes its own entities.
                     publishChangeLog.PublishedEntities[entityChange.Id] = modelChangeSet.Id;
                  }
               }
            }

            List<EntityRow> entityRows = new List<EntityRow>();
            entityRows.AddRange(GetFullDatabaseRowsFromDataEntries(operableDataEntries));
            entityRows.AddRange(entityRowsMarkedForDeletion);

            // Change sets that produce no rows get no entry, so the dictionary keys can skip
            // indexes. Each entry keeps a copy of the log as it stands after its set.
            if (entityRows.IsNotEmpty())
            {
               entityRowsByChangeSetIndex.Add(modelChangeSet.ChangeSetIndex, entityRows);
               publishChangeLogsBySetIndex.Add(modelChangeSet.ChangeSetIndex, new PublishChangeLog(publishChangeLog.Id, publishChangeLog.PersistencePath) { PublishedEntities = new Dictionary<Identifier, Identifier>(publishChangeLog.PublishedEntities) });
            }
         }

         return entityRowsByChangeSetIndex;
      }

      /// <summary>
      /// Turns the add and update changes of one entity into operable entries. Delete changes are
      /// handled by the caller.
      /// </summary>
      private IList<OperableDataEntry> GetDataEntriesFromEntityChange(EntityChange entityChange, IEntityDefinition entityDefinition, List<Identifier> legacyColumnNames)
      {
         List<OperableDataEntry> dataEntries = new List<OperableDataEntry>();

         foreach (DataEntryChange dataEntryChange in entityChange.DataEntryChanges.Where(
            change => change.ChangeType == ChangeType.Add || change.ChangeType == ChangeType.Update)
            )
         {
            // Enumeration entries use the property names parsed as identifiers as columns, and
            // event entries use the six fixed event columns. Otherwise the list passed in, or the
            // one assigned for an earlier entry in this loop, is used.
            if (dataEntryChange.DataEntryType == DataEntryType.Enumeration)
            {
               legacyColumnNames = entityDefinition.Properties.SimpleProperties.Union<EntityDefinitionProperty>(entityDefinition.Properties.ChildEntityProperties).Select(property => Identifier.Parse(property.Name)).ToList();
            }
            else if (dataEntryChange.DataEntryType == DataEntryType.Event)
            {
               legacyColumnNames = new List<Identifier>
               {
                  Identifier.Parse("Name"),
                  Identifier.Parse("DisplayName"),
                  Identifier.Parse("Tags"),
                  Identifier.Parse("ExecutionPriority"),
                  Identifier.Parse("InputView"),
                  Identifier.Parse("ResultView")
               };
            }

            OperableDataEntry operableDataEntry = new OperableDataEntry(dataEntryChange.DataEntryType, dataEntryChange.Id, legacyColumnNames, entityDefinition)
            {
               ChangeType = dataEntryChange.ChangeType
            };
            foreach (DataValueChange dataValueChange in dataEntryChange.DataValueChanges)
            {
               // Value changes whose id is not among the entry's data values are ignored.
               if (operableDataEntry.DataValues.Contains(dataValueChange.Id))
               {
                  if (dataEntryChange.ChangeType == ChangeType.Update)
                  {
                     // For updates, values are copied only when the currency or the value differs
                     // between from and to.
                     if (
                        !Equals(dataValueChange.ToCurrencyId, dataValueChange.FromCurrencyId)
                        ||
                        !Equals(dataValueChange.ToValue, dataValueChange.FromValue))
                     {
                        operableDataEntry.DataValues[dataValueChange.Id].CurrencyId = dataValueChange.ToCurrencyId;
                        operableDataEntry.DataValues[dataValueChange.Id].Value = dataValueChange.ToValue;

                        // Only a value that changed to null is added to ChangedDataValues, and
                        // only those values get columns on update rows.
                        if (!Equals(dataValueChange.ToValue, dataValueChange.FromValue) && dataValueChange.ToValue == null)
                        {
                           operableDataEntry.ChangedDataValues.Add(operableDataEntry.DataValues[dataValueChange.Id]);
                        }
                     }
                  }
                  else
                  {
                     // Adds copy every matching value change without comparing.
                     operableDataEntry.DataValues[dataValueChange.Id].CurrencyId = dataValueChange.ToCurrencyId;
                     operableDataEntry.DataValues[dataValueChange.Id].Value = dataValueChange.ToValue;
                  }
               }
            }

            dataEntries.Add(operableDataEntry);
         }



         return dataEntries;
      }

      /// <summary>
      /// Event entries go to the fixed event table, and all other entries go to the table of the
      /// replacement entity of their owner. Failures are logged with the entry id and rethrown.
      /// </summary>
      private EntityRow GetDatabaseRowFromDataEntry(DataEntry dataEntry)
      {
         try
         {
            IEntityDefinition refinedEntityDefinition =
               TranslationModelManagementService.Current.FindReplacementEntity(dataEntry.Owner,
                  ProjectDefinition.Current.Context);

            return dataEntry.DataEntryType == DataEntryType.Event
               ? GetDatabaseRowFromEvent(dataEntry)
               : GetDatabaseRowFromParent(dataEntry, refinedEntityDefinition);
         }
         catch (Exception exception)
         {
            ExceptionLogger.LogException(exception, "creating an entity row from data entry [{0}]", dataEntry.Id);
            throw;
         }
      }

      /// <summary>
      /// Name is read without a null check, so every event entry must carry a Name value. The other
      /// five columns are set only when their value is not null. ExecutionPriority is converted to
      /// an int to match the Integer column.
      /// </summary>
      private EntityRow GetDatabaseRowFromEvent(DataEntry dataEntry)
      {
         EntityTable table = GetEventTable();

         EntityRow dataRow = table.NewRow(dataEntry.Id.Value);
         dataRow["Name"] = dataEntry.DataValues[Identifier.Parse("Name")].Value as string;

         if (dataEntry.DataValues[Identifier.Parse("DisplayName")].Value != null)
         {
            dataRow["DisplayName"] = dataEntry.DataValues[Identifier.Parse("DisplayName")].Value as string;
         }

         if (dataEntry.DataValues[Identifier.Parse("Tags")].Value != null)
         {
            dataRow["Tags"] = dataEntry.DataValues[Identifier.Parse("Tags")].Value as string;
         }

         if (dataEntry.DataValues[Identifier.Parse("ExecutionPriority")].Value != null)
         {
            dataRow["ExecutionPriority"] = Convert.ToInt32(dataEntry.DataValues[Identifier.Parse("ExecutionPriority")].Value);
         }

         if (dataEntry.DataValues[Identifier.Parse("InputView")].Value != null)
         {
            dataRow["InputView"] = dataEntry.DataValues[Identifier.Parse("InputView")].Value as string;
         }

         if (dataEntry.DataValues[Identifier.Parse("ResultView")].Value != null)
         {
            dataRow["ResultView"] = dataEntry.DataValues[Identifier.Parse("ResultView")].Value as string;
         }

         // A plain DataEntry comes from full regeneration and is always an insert. Operable
         // entries take their operation from their change type.
         OperableDataEntry operableDataEntry = dataEntry as OperableDataEntry;
         if (operableDataEntry != null)
         {
            switch (operableDataEntry.ChangeType)
            {
               case ChangeType.Add:
                  dataRow.Operation = RowOperation.Insert;
                  break;
               case ChangeType.Update:
                  dataRow.Operation = RowOperation.Update;
                  break;
               case ChangeType.Delete:
                  dataRow.Operation = RowOperation.Delete;
                  break;
               // Change types not listed give RowOperation.NoOp.
               default:
                  dataRow.Operation = RowOperation.NoOp;
                  break;
            }
         }
         else
         {
            dataRow.Operation = RowOperation.Insert;
         }

         return dataRow;
      }

      /// <summary>
      /// For update rows only ChangedDataValues are written, while inserts and other operations
      /// write all data values of the entry.
      /// </summary>
      private EntityRow GetDatabaseRowFromParent(DataEntry dataEntry, IEntityDefinition entityDefinition)
      {
         EntityTable table = CreateEntityTable(
            entityDefinition.Name,
            entityDefinition.Namespace.Name,
            entityDefinition.LibraryDefinition.LocalizationCountryCode);

         EntityRow dataRow = table.NewRow(dataEntry.Id.Value);
         OperableDataEntry operableDataEntry = dataEntry as OperableDataEntry;
         if (operableDataEntry != null)
         {
            switch (operableDataEntry.ChangeType)
            {
               case ChangeType.Add:
                  dataRow.Operation = RowOperation.Insert;
                  break;
               case ChangeType.Update:
                  dataRow.Operation = RowOperation.Update;
                  break;
               case ChangeType.Delete:
                  dataRow.Operation = RowOperation.Delete;
                  break;
               default:
                  dataRow.Operation = RowOperation.NoOp;
                  break;
            }

            if (dataRow.Operation == RowOperation.Update)
            {
               foreach (DataValue dataValue in operableDataEntry.ChangedDataValues)
               {
                  AddDatabaseColumnForDataValue(operableDataEntry, entityDefinition, dataValue, dataRow);
               }
            }
            else
            {
               foreach (DataValue dataValue in dataEntry.DataValues)
               {
                  AddDatabaseColumnForDataValue(dataEntry, entityDefinition, dataValue, dataRow);
               }
            }
         }
         else
         {
            dataRow.Operation = RowOperation.Insert;

            foreach (DataValue dataValue in dataEntry.DataValues)
            {
               AddDatabaseColumnForDataValue(dataEntry, entityDefinition, dataValue, dataRow);
            }
         }

         return dataRow;
      }

      /// <summary>
      /// Enumeration entries resolve properties against the passed entity definition, and other
      /// entries against their own owner.
      /// </summary>
      private void AddDatabaseColumnForDataValue(DataEntry dataEntry, IEntityDefinition entityDefinition, DataValue dataValue, EntityRow dataRow)
      {
         IEntityDefinition ownerEntityDefinition = dataEntry.DataEntryType == DataEntryType.Enumeration
            ? entityDefinition
            : dataEntry.Owner;
         ITypeDefinition propertyType = GetPropertyType(ownerEntityDefinition, dataValue);

         // Matches by property id first and then by the property name parsed as an identifier, so
         // values keyed by name, as built for enumeration and event entries, still find their
         // property.
         EntityDefinitionProperty refinedProperty = ownerEntityDefinition.Properties.FirstOrDefault(currentProperty => currentProperty.Id == dataValue.PropertyId) ??
                                                    ownerEntityDefinition.Properties.FirstOrDefault(currentProperty => Identifier.Parse(currentProperty.Name) == dataValue.PropertyId);

         // Stays empty when neither lookup finds a property.
         string modifiedPropertyName = string.Empty;
         if (refinedProperty != null)
         {
            modifiedPropertyName = refinedProperty.Name;
         }

         // Currency properties are written as a Currency object holding the currency id and the
         // amount.
         if (propertyType is CurrencyTypeDefinition)
         {
            dataRow[modifiedPropertyName] = GetCurrency(dataValue);
         }
         else if (dataValue.Value is IEnumerable<Object>)
         {
            // Only Identifier items are kept, as their string values. Example: two identifiers and
            // one string give a two-item list, and a list with no identifiers writes null.
            IEnumerable<Object> objects = dataValue.Value as IEnumerable<Object>;
               {
                  List<string> values = new List<string>();
                  foreach (var item in objects)
                  {
                     var identifier = item as Identifier;
                     if (identifier != null)
                     {
                           values.Add(identifier.Value);
                     }
                  }

                  if (values.IsNotEmpty())
                  {
                     dataRow[modifiedPropertyName] = values;
                  }
                  else
                  {
                     dataRow[modifiedPropertyName] = null;
                  }
               }
         }
         else if (dataValue.Value is Identifier)
         {
            dataRow[modifiedPropertyName] = (dataValue.Value as Identifier).Value;
         }
         else
         {
            // Sequence-typed values leave the column unset in the row.
            if (propertyType is SequenceTypeDefinition)
            {
            }
            else if (object.Equals(dataValue.Value, "\"\""))
            {
               // *NOTE this is a bad bad hack put in by the generation team to get around the situation where you can't have ""
               dataRow[modifiedPropertyName] = string.Empty;
            }
            else
            {
               dataRow[modifiedPropertyName] = dataValue.Value;
            }
         }
      }

      /// <summary>
      /// Describes the fixed six-column EventProcess table. Its column names must match the keys
      /// written in GetDatabaseRowFromEvent.
      /// </summary>
      private EntityTable GetEventTable()
      {
         List<SpecialEntityTableColumnInfo> eventColumns = new List<SpecialEntityTableColumnInfo>
         {
            new SpecialEntityTableColumnInfo
            {
               DataType = ColumnDataType.Text,
               IsOptional = false,
               Name = "Name"
            },
            new SpecialEntityTableColumnInfo
            {
               DataType = ColumnDataType.Text,
               IsOptional = true,
               Name = "DisplayName"
            },
            new SpecialEntityTableColumnInfo
            {
               DataType = ColumnDataType.Text,
               IsOptional = true,
               Name = "Tags"
            },
            new SpecialEntityTableColumnInfo
            {
               DataType = ColumnDataType.Integer,
               IsOptional = true,
               Name = "ExecutionPriority"
            },
            new SpecialEntityTableColumnInfo
            {
               DataType = ColumnDataType.Text,
               IsOptional = true,
               Name = "InputView"
            },
            new SpecialEntityTableColumnInfo
            {
               DataType = ColumnDataType.Text,
               IsOptional = true,
               Name = "ResultView"
            }
         };
         SpecialEntityTableInfo entityTableInfo = new SpecialEntityTableInfo
         {
            EntityName = "EventProcess",
            Properties = eventColumns
         };

         return _migration.CreateEntityTable(entityTableInfo);
      }

      /// <summary>
      /// The currency id is always read, so currency values must carry one. The amount is converted
      /// to decimal only when a value is present.
      /// </summary>
      private Currency GetCurrency(DataValue dataValue)
      {
         Currency currency = new Currency
         {
            DefinitionClientId = dataValue.CurrencyId.Value
         };
         if (dataValue.Value != null)
         {
            currency.Amount = Convert.ToDecimal(dataValue.Value);
         }

         return currency;
      }

      private bool HasModelChanged(long lastUpdateTimestamp)
      {
         return lastUpdateTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp ||
                 lastUpdateTimestamp < ProcessDefinitionService.Current.LastUpdateTimestamp;
      }

      /// <summary>
      /// Used for success as well as failure, and the status tells them apart.
      /// </summary>
      private void RaisePublishChangeErrorEvent(DatabaseUpdateStatus status, string message, bool isMostPermanent = false)
      {
         UpdateDatabaseEvent.PublishEvent(new UpdateDatabaseEventData(status, message, isMostPermanent));
      }

      /// <summary>
      /// Locates the last project DLL build from the database path, the project name and the group.
      /// Both the regeneration path and the schema update read their structure from it.
      /// </summary>
      private string GetLastBuildPath()
      {
         return FileSystemPathService.Current.GetLastProjectDllBuildPath(
            ProjectDefinition.Current.GetDatabasePath(),
            ProjectDefinition.Current.Name,
            ProjectDefinition.Current.Group);
      }
   }
}
