/*
 * Builds a SQL Server seed script from a set of modified entity rows and returns it as
 * SectionedText. A new section starts whenever the writer's buffer reaches a configured length.
 * GenerateSeedScriptSql runs four phases in a fixed order. The first creates the event
 * registration, the event process and the system users. The second writes insert, update and
 * delete statements for each row in dependency order. The third writes history inserts that copy
 * rows captured in temp tables, and the fourth writes a junction-table map. Instance sets remember
 * which temp tables, variables, sequence variables, history statements and junction tables were
 * already emitted, so each is written once. Deletes are deferred on a stack and written last,
 * between statements that turn constraint checking off and back on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Renravel.Common.Exception;
using VelroLor.DataMaintenance.Interface;
using VelroLor.Framework;
using VelroLor.Framework.CodeWriters;
using VelroLor.Framework.DataStructures;
using VelroLor.Framework.Text;

namespace VelroLor.DataMaintenance.Database
{
   /// <summary>
   /// Holds per-generation state in instance fields, so one instance should produce one script at a
   /// time. GenerateSeedScriptSql clears most of that state when it finishes, and MakeExecutable
   /// clears the declared-variable set.
   /// </summary>
   public class SqlServerSeedScriptGenerator : SqlServerScriptGenerator
   {
      /// <summary>
      /// Written into EventProcess by the initial script; later scripts find their
      /// EventRegistrationId by joining on this process name.
      /// </summary>
      private const string DMU_PROCESS_NAME = "System.DMU";
      /// <summary>
      /// SQL variable holding the EventRegistrationId that inserted, updated and history rows are
      /// stamped with; GenerateEventEntries reassigns it during initialization.
      /// </summary>
      private const string EVENT_REGISTRATION_ID_VARIABLE_NAME = "@EventRegistrationId";
      /// <summary>
      /// SQL variable holding the Id of the root row of the inheritance chain currently being
      /// written; it is reassigned before each row and component table that needs it.
      /// </summary>
      private const string INHERITANCE_ROOT_ID_VARIABLE_NAME = "@InheritanceRootId";

      /// <summary>
      /// Length threshold, compared with CodeWriter.Length, at which CheckForSectionBreak closes a
      /// section; read once from settings in the constructor.
      /// </summary>
      private readonly int _sectionSize;
      /// <summary>
      /// Keyed by history table name. The first statement registered for a table is kept and later
      /// ones are ignored. One statement per table is enough because it copies every row of that
      /// table's temp table, which collects OUTPUT rows from all statements on the table.
      /// </summary>
      private readonly Dictionary<string, string> _historyStatements;
      /// <summary>
      /// Names of #temp tables already created in this generation. Each temp table is created by
      /// SELECT INTO only once and then shared by every later OUTPUT INTO for the same table.
      /// </summary>
      private readonly HashSet<string> _createdTempTableNames;
      /// <summary>
      /// Variables declared through GenerateDeclareVariable. A repeated declaration returns an
      /// empty string instead of a second DECLARE, which SQL Server would reject in the same batch.
      /// </summary>
      private readonly HashSet<string> _createdEntityIdVariableNames;
      /// <summary>
      /// Tables whose sequence variable has been declared in the current section only; BeginSection
      /// clears it and EndSection writes the SequenceData upsert for each entry.
      /// </summary>
      private readonly HashSet<string> _sequencedTableNames;
      /// <summary>
      /// Distinct junction tables touched by EntityList columns, compared by key names and table
      /// name; consumed by GenerateJunctionTableMapTableSql.
      /// </summary>
      private readonly HashSet<EntityListJunctionTable> _junctionTables;
      /// <summary>
      /// Set by OrderModifiedEntityRows and keyed by ClientId; each list holds the rows that must
      /// be written before that row. BuildColumnValueCsv also reads it to find a child row's
      /// parent.
      /// </summary>
      private IDictionary<string, List<EntityRow>> _rowDbDependencyTable;
      /// <summary>
      /// One entry per deleted row, pushed in sorted order and popped last-first, so rows are
      /// deleted in the reverse of their dependency order.
      /// </summary>
      private readonly Stack<PendingDeleteSqlStatement> _pendingDeleteSqlStatements;

      public SqlServerSeedScriptGenerator()
      {
         _historyStatements = new Dictionary<string, string>();
         _createdTempTableNames = new HashSet<string>();
         _createdEntityIdVariableNames = new HashSet<string>();
         _sequencedTableNames = new HashSet<string>();
         _junctionTables = new HashSet<EntityListJunctionTable>();
         _pendingDeleteSqlStatements = new Stack<PendingDeleteSqlStatement>();

         // SettingsService.Current must be available when the generator is constructed; the size
         // is not re-read later.
         _sectionSize = SettingsService.Current.ScriptSectionSize;
      }

      /// <summary>
      /// Runs the phases in order and returns the accumulated sections. On any exception the partly
      /// built script is logged as "UnfinishedScript" before the exception is rethrown. The finally
      /// block resets per-generation state. The sequence set is reset by BeginSection, and the
      /// pending deletes are reset at the start of the modification phase.
      /// </summary>
      public SectionedText GenerateSeedScriptSql(EntityRowCollection modifiedEntityRows, List<TableName> specialHandlingSecurityTableNames, string securityGroupTable, DynamicKeyedCollection<string, TableName> systemTableNames)
      {
         // Add 'SECTION MARKER <LocationName>' markers to script for splitting script by event modified entityRows when insert script created
         var sb = new SectionedText("-- SECTION MARKER" + Environment.NewLine);
         try
         {
            // Must run first. It declares @EventRegistrationId, @InheritanceRootId and the
            // ObjectId and TimeStamp variables that every later statement references.
            GenerateInitializationSql(sb, systemTableNames);
            GenerateModifyEntityTablesSql(sb, modifiedEntityRows, specialHandlingSecurityTableNames, securityGroupTable, systemTableNames);
            // History comes after all modifications because each history INSERT reads temp tables
            // that are only complete once every OUTPUT clause has run.
            GenerateInsertHistoryStatements(sb);
            GenerateJunctionTableMapTableSql(sb);
            return sb;
         }
         catch (Exception)
         {
            // Sections already added are logged, including the partial section that
            // GenerateModifyEntityTablesSql adds in its own catch block.
            ScriptLog.Write("UnfinishedScript", sb, DeploymentScript.ScriptType.Seed);
            throw;
         }
         finally
         {
            // Clearing these lets the same instance generate another script without skipping
            // declarations or temp-table creation because of the previous run.
            _historyStatements.Clear();
            _createdEntityIdVariableNames.Clear();
            _createdTempTableNames.Clear();
            _junctionTables.Clear();
         }
      }

      /// <summary>
      /// Clears the writer's text and the set of sequenced tables. Each section then declares and
      /// re-reads any sequence variable it uses instead of relying on text written in an earlier
      /// section.
      /// </summary>
      private void BeginSection(CodeWriter writer)
      {
         writer.Clear();
         _sequencedTableNames.Clear();
      }

      /// <summary>
      /// Closes a section by writing the SequenceData upsert for every sequence used in it, before
      /// the caller takes the writer's text.
      /// </summary>
      private void EndSection(CodeWriter writer)
      {
         GenerateUpsertSequenceTable(writer);
      }

      /// <summary>
      /// Called only between complete statements, so a statement is never split across sections. A
      /// section can exceed _sectionSize by the length of its last statement; for example, with a
      /// size of 1000, a buffer of 1200 characters is closed and a new section starts.
      /// </summary>
      private void CheckForSectionBreak(CodeWriter writer, SectionedText script)
      {
         if (writer.Length < _sectionSize) return;

         EndSection(writer);
         script.AddSection(writer.ToString());
         BeginSection(writer);
      }

      /// <summary>
      /// Writes the variable declarations that every executable script needs. The initial script
      /// inserts a fresh EventRegistration without a process and captures its identity. Later
      /// scripts look up the existing registration linked to the DMU process instead.
      /// </summary>
      private void WriteCommonInitialization(CodeWriter writer, bool isInitial)
      {
         // Uses the untracked DeclareVariableSql, so this DECLARE is written every time regardless
         // of _createdEntityIdVariableNames.
         writer.WriteLine(GenerateDeclareVariableSql(EVENT_REGISTRATION_ID_VARIABLE_NAME, "INT"));
         if (isInitial)
         {
            // This first registration exists so that the EventProcess insert in
            // GenerateEventEntries has an @EventRegistrationId to reference.
            GenerateInsertEventRegistration(writer, false);
            GenerateInitializeVariableSql(writer, EVENT_REGISTRATION_ID_VARIABLE_NAME, "SCOPE_IDENTITY()");
         }
         else
         {
            // The value is spliced after "SELECT @EventRegistrationId =", so the FROM and JOIN
            // clause here forms the rest of that SELECT.
            GenerateInitializeVariableSql(writer, EVENT_REGISTRATION_ID_VARIABLE_NAME, $"[EventRegistration].[EventRegistrationId] FROM [dbo].[EventRegistration] JOIN [dbo].[EventProcess] ON [EventProcess].[Id] = [EventRegistration].[EventProcessId] AND [EventProcess].[Name] = '{DMU_PROCESS_NAME}'");
         }

         // These three go through the tracked GenerateDeclareVariable, so a repeat within one
         // generation writes an empty line instead of a second DECLARE.
         writer.WriteLine(GenerateDeclareVariable(INHERITANCE_ROOT_ID_VARIABLE_NAME, "INT"));
         writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName(EntityColumn.ObjectIdColumnName), "[NVARCHAR](MAX)"));
         writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName(EntityColumn.TimeStampColumnName), "[VARBINARY](MAX)"));
         writer.WriteLine();
      }

      /// <summary>
      /// Writes the whole initialization into a single section without checking the section size.
      /// The event entries come first, then the two system users, then the user Ids written onto
      /// the registration.
      /// </summary>
      private void GenerateInitializationSql(SectionedText script, KeyedCollection<string, TableName> systemTableNames)
      {
         using (var writer = new CodeWriter())
         {
            BeginSection(writer);
            WriteCommonInitialization(writer, true);
            writer.WriteLine();

            // Declared here because GenerateEventEntries and GenerateInitializeUserIdSql assign
            // these variables below.
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("EventProcessId"), "INT"));
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("DataMaintenanceUserId"), "INT"));
            writer.WriteLine();
            GenerateEventEntries(writer);
            writer.WriteLine();

            // Only the schema of the "User" system table is used; the indexer throws if no "User"
            // entry is present.
            var schema = systemTableNames["User"].Schema;
            GenerateInsertUserSql(writer, schema, "System");
            GenerateInsertUserSql(writer, schema, "DataMaintenance");
            // Read after both guarded inserts, so the variable gets the Id whether the user was
            // inserted now or already existed.
            GenerateInitializeUserIdSql(writer, "DataMaintenanceUserId", schema, "DataMaintenance");
            // The registration is inserted before the user exists, so its user columns are filled
            // in afterwards. This targets the registration currently in @EventRegistrationId,
            // which is the one GenerateEventEntries created.
            writer.WriteLine($"UPDATE [{DatabaseInfo.DefaultSchemaName}].[EventRegistration]");
            writer.BeginIndent(3);
            writer.WriteLine("SET [AddedByUserId] = {0}DataMaintenanceUserId,", ParameterPrefix);
            writer.BeginIndent(4);
            writer.WriteLine("[ExecutedByUserId] = {0}DataMaintenanceUserId", ParameterPrefix);
            writer.EndIndent();
            writer.EndIndent();
            writer.BeginIndent(1);
            writer.WriteLine("WHERE [EventRegistrationId] = {0}EventRegistrationId", ParameterPrefix);
            writer.EndIndent();

            writer.WriteLine();

            EndSection(writer);
            script.AddSection(writer.ToString());
         }
      }

      /// <summary>
      /// The IF NOT EXISTS guard makes the user insert idempotent per user name. The user gets a
      /// new lowercase GUID as its ObjectId. The history copy, with Version 1 and the Insert
      /// operation, sits in the same BEGIN block, so it is written only when the user was actually
      /// inserted.
      /// </summary>
      private static void GenerateInsertUserSql(CodeWriter writer, string schemaName, string userName)
      {
         writer.WriteLine(BuildComment($"Insert user {userName}."));
         writer.WriteLine("IF NOT EXISTS(");
         writer.BeginIndent(14);
         writer.WriteLine("SELECT *");
         writer.BeginIndent(2);
         writer.WriteLine($"FROM [{schemaName}].[User]");
         writer.EndIndent(1);
         writer.WriteLine("WHERE [Username] = N'{0}'", userName);
         writer.EndIndent();
         writer.WriteLine(") BEGIN");
         writer.BeginIndent();
         writer.WriteLine($"INSERT [{schemaName}].[User]");
         writer.BeginIndent(7);
         writer.Write("([Username]");
         writer.WriteLine(", [EventRegistrationId], [{0}])", EntityColumn.ObjectIdColumnName);
         writer.EndIndent();
         writer.Write("VALUES ('{0}'", userName);
         writer.WriteLine(", @EventRegistrationId, LOWER(NEWID()))", userName);
         writer.WriteLine();
         writer.WriteLine(BuildComment($"History for '{userName}'."));
         writer.WriteLine($"INSERT [{schemaName}].[UserHistory]");
         writer.BeginIndent(7);
         writer.Write("([Id], [Version], [Username]");
         writer.WriteLine(", [EventRegistrationId], [{0}], [{1}], [{2}])", EntityColumn.ObjectIdColumnName, EntityColumn.OperationColumnName, EntityColumn.TimeStampColumnName);
         writer.EndIndent();
         // Copies the just-inserted row back out of User, so the history row gets the identity Id
         // and the timestamp that the database assigned.
         writer.Write("SELECT [{0}], 1, [UserName]", EntityColumn.IdColumnName);
         writer.WriteLine(", @EventRegistrationId, [{0}], '{1}', [{2}]", EntityColumn.ObjectIdColumnName, RowOperation.Insert, EntityColumn.TimeStampColumnName);
         writer.BeginIndent(2);
         writer.WriteLine($"FROM [{schemaName}].[User]");
         writer.EndIndent();
         writer.BeginIndent(1);
         writer.WriteLine("WHERE [Username] = N'{0}'", userName);
         writer.EndIndent();
         writer.EndIndent();
         writer.WriteLine("END");
         writer.WriteLine();
      }

      /// <summary>
      /// Prepends "@" to the given name, so callers pass the bare name, for example
      /// "DataMaintenanceUserId". The variable must already be declared.
      /// </summary>
      private static void GenerateInitializeUserIdSql(CodeWriter writer, string variableName, string schemaName, string userName)
      {
         writer.WriteLine($"SELECT @{variableName} = {EntityColumn.IdColumnName}");
         writer.BeginIndent(2);
         writer.WriteLine($"FROM [{schemaName}].[User]");
         writer.EndIndent();
         writer.BeginIndent(1);
         writer.WriteLine("WHERE [Username] = N'{0}'", userName);
         writer.EndIndent();
         writer.WriteLine();
      }


      /// <summary>
      /// Writes all row modifications. Inserts and updates are written immediately in dependency
      /// order, with a possible section break after each row. Deletes are collected during the loop
      /// and written afterwards in reverse order, with constraint checking turned off for the
      /// affected tables.
      /// </summary>
      private void GenerateModifyEntityTablesSql(SectionedText script, EntityRowCollection modifiedEntityRows, ICollection<TableName> specialHandlingSecurityTableNames, string securityGroupTable, DynamicKeyedCollection<string, TableName> systemTableNames)
      {
         // Removes any pending deletes left on the stack from an earlier failed run.
         _pendingDeleteSqlStatements.Clear();

         using (var writer = new CodeWriter())
         {
            try
            {
               BeginSection(writer);
               // OrderModifiedEntityRows also fills _rowDbDependencyTable, which
               // BuildColumnValueCsv needs while the inserts are being written.
               foreach (var modifiedEntityRow in OrderModifiedEntityRows(modifiedEntityRows))
               {
                  GenerateModifyEntityTableSql(writer, modifiedEntityRow, specialHandlingSecurityTableNames, securityGroupTable, systemTableNames);
                  CheckForSectionBreak(writer, script);
               }

               // Flattens every pending delete's table names into bracketed strings. The names are
               // unique within one pending delete but can repeat across rows, so the same ALTER
               // TABLE may be written more than once.
               var constraintChangeTableNames = _pendingDeleteSqlStatements.SelectMany(pendingDeleteSqlStatement => pendingDeleteSqlStatement.TableNames, (pendingDeleteSqlStatement, tableName) => tableName.ToBracketedString()).ToList();

               // Turn off constraint checking for the tables with pending deletes
               foreach (var constraintChangeTableName in constraintChangeTableNames)
               {
                  // NOCHECK disables foreign key and check constraints, so the deferred deletes do
                  // not fail on references between the rows being removed.
                  GenerateChangeTableConstraintSql(writer, constraintChangeTableName, false);
               }

               // Write out all the deleted SQL statements such that an inheritance root id variable is written prior to each delete statement
               // We don't write out the initialize variable statement with the delete statement because the statement can be big enough to break a section
               if (!_pendingDeleteSqlStatements.IsEmpty())
               {
                  writer.BeginIndentAt(0);
                  while (!_pendingDeleteSqlStatements.IsEmpty())
                  {
                     // Each pending delete is one deleted row; because the stack is LIFO, the last
                     // row written in the sorted order is deleted first.
                     var pendingDeleteSqlStatement = _pendingDeleteSqlStatements.Pop();

                     // Add inheritance root id variable declaration at top of deleted statements
                     writer.WriteLine(GenerateDeclareVariable(INHERITANCE_ROOT_ID_VARIABLE_NAME, "INT"));

                     // Add inheritance root id variable initialization before delete statement, if we need an inheritance variable (i.e. not DELETE statement root node)
                     if (pendingDeleteSqlStatement.InitializeIdVariableSqlStatement != null)
                        writer.WriteLine(pendingDeleteSqlStatement.InitializeIdVariableSqlStatement);

                     // Component statements were pushed root first, so popping writes the most
                     // derived table's DELETE first. For example, with components A (root), B and
                     // C, they are written in the order C, B, A.
                     while (!pendingDeleteSqlStatement.DeleteSqlStatements.IsEmpty())
                     {
                        writer.WriteMultiLine(pendingDeleteSqlStatement.DeleteSqlStatements.Pop());
                     }
                     // Section breaks are only checked after a row's full set of DELETEs, so those
                     // statements stay in one section with their variable initialization.
                     CheckForSectionBreak(writer, script);
                  }

                  writer.EndIndent();
               }

               // Turn constraint checking back on for the tables with pending deletes
               foreach (var constraintChangeTableName in constraintChangeTableNames)
               {
                  // WITH CHECK CHECK re-enables the constraints and validates the rows that
                  // remain, so a delete that left a dangling reference fails here.
                  GenerateChangeTableConstraintSql(writer, constraintChangeTableName, true);
               }

               // The final section always closes with EndSection, so any sequence variables used
               // after the last section break are written back to SequenceData.
               EndSection(writer);
               script.AddSection(writer.ToString());
            }
            catch (Exception)
            {
               // Adds whatever was written before the failure, so the caller's unfinished-script
               // log includes it, and then rethrows.
               EndSection(writer);
               script.AddSection(writer.ToString());
               throw;
            }
         }
      }

      /// <summary>
      /// Writes one row's statements for each component table of its inheritance chain, from the
      /// first ancestor down to the row's own table. Special security junction cleanup and
      /// EntityList junction rewrites follow. For a delete, only the temp-table creation is written
      /// now; the DELETE text is stored in a PendingDeleteSqlStatement that the caller writes
      /// later.
      /// </summary>
      private void GenerateModifyEntityTableSql(CodeWriter writer, EntityRow modifiedEntityRow, ICollection<TableName> specialHandlingSecurityTableNames, string securityGroupTable, DynamicKeyedCollection<string, TableName> systemTableNames)
      {
         // Insert for each child table, from root all the way down
         var inheritanceRoot = true;
         var inheritanceRootEntityTable = modifiedEntityRow.EntityTable;
         PendingDeleteSqlStatement pendingDeleteSqlStatement = null;
         // For example, for a table C with ancestors A and B, this yields [A, B, C] when
         // AncestorTables lists the root first, and A is treated as the inheritance root.
         var componentEntityTables = new List<EntityTable>(modifiedEntityRow.EntityTable.AncestorTables) {modifiedEntityRow.EntityTable};
         foreach (var componentEntityTable in componentEntityTables)
         {
            // True only on the first iteration, so inheritanceRootEntityTable becomes the first
            // table and keeps that value for the later components.
            if (inheritanceRoot)
            {
               inheritanceRootEntityTable = componentEntityTable;
            }

            switch (modifiedEntityRow.Operation)
            {
               case RowOperation.Insert:
                  GenerateInsertTableSql(writer, modifiedEntityRow, componentEntityTable, inheritanceRootEntityTable, systemTableNames);
                  break;
               case RowOperation.Update:
                  GenerateUpdateTableSql(writer, modifiedEntityRow, componentEntityTable, inheritanceRootEntityTable, systemTableNames);
                  break;
               case RowOperation.Delete:
                  // One PendingDeleteSqlStatement is created at the root and shared by the row's
                  // later component tables, which add their DELETEs to it.
                  if (inheritanceRoot)
                  {
                     pendingDeleteSqlStatement = new PendingDeleteSqlStatement();
                     _pendingDeleteSqlStatements.Push(pendingDeleteSqlStatement);
                  }

                  GenerateDeleteTableSql(writer, modifiedEntityRow, componentEntityTable, inheritanceRootEntityTable, pendingDeleteSqlStatement);
                  break;
            }

            inheritanceRoot = false;
         }

         // Runs for every operation and is written immediately, so for a delete the referencing
         // junction rows are removed before the deferred DELETE of the row itself.
         if (specialHandlingSecurityTableNames.Contains(modifiedEntityRow.EntityTable.TableName))
         {
            // Initialize the inheritanceRootId variable with the Id of the modified entity row
            GenerateInitializeVariableSql(writer, INHERITANCE_ROOT_ID_VARIABLE_NAME, BuildObjectIdToIdColumn(inheritanceRootEntityTable.TableName.ToBracketedString(), modifiedEntityRow.ObjectId));

            // Delete all of the referencing junction tables
            foreach (var referencingJunctionTable in modifiedEntityRow.EntityTable.GetReferencingJunctionTables(securityGroupTable))
            {
               // Matches on each junction table's secondary key, removing every link that points
               // at this row from the tables GetReferencingJunctionTables returns for
               // securityGroupTable.
               GenerateDeleteJunctionTableBySecondaryKeySql(writer, referencingJunctionTable, INHERITANCE_ROOT_ID_VARIABLE_NAME);
            }
         }

         // Insert and update rewrite only the EntityList columns that were modified. A delete
         // visits every EntityList column, so all of the row's junction rows are removed.
         IEnumerable<EntityColumn> modifiedEntityColumns;
         switch (modifiedEntityRow.Operation)
         {
            case RowOperation.Insert:
            case RowOperation.Update:
               modifiedEntityColumns = from modifiedColumnName in modifiedEntityRow.ModifiedColumnNames
                                       select modifiedEntityRow.EntityTable.Columns[modifiedColumnName]
                  into modifiedColumn
                                       where modifiedColumn.RelationType == RelationType.EntityList
                                       select modifiedColumn;
               break;
            case RowOperation.Delete:
               // On a delete, the column's value can be null; GenerateModifyJunctionTableSql then
               // writes only the DELETE and no re-inserts.
               modifiedEntityColumns = modifiedEntityRow.EntityTable.Columns.Where(modifiedColumn => modifiedColumn.RelationType == RelationType.EntityList);
               break;
            default:
               // Operations other than insert, update and delete get no junction handling.
               return;
         }

         foreach (var modifiedEntityColumn in modifiedEntityColumns)
         {
            var referencingJunctionEntityTable = modifiedEntityRow.EntityTable.FindEntityTable(modifiedEntityColumn.RelatedTableName);
            // The related row's Id is looked up in the related table's inheritance root when it
            // has one, and otherwise in the related table itself.
            var secondaryTableInheritanceRootTableName = referencingJunctionEntityTable.InheritanceRootEntityTable == null ? modifiedEntityColumn.RelatedTableName : referencingJunctionEntityTable.InheritanceRootEntityTable.TableName;
            // Uses the root table's own IdName, because the primary key column of an inheritance
            // root can differ from the default Id column.
            GenerateInitializeVariableSql(writer, INHERITANCE_ROOT_ID_VARIABLE_NAME, BuildObjectIdToIdColumn(inheritanceRootEntityTable.TableName.ToBracketedString(), inheritanceRootEntityTable.IdName, modifiedEntityRow.ObjectId));
            GenerateModifyJunctionTableSql(writer, modifiedEntityColumn.JunctionTable, INHERITANCE_ROOT_ID_VARIABLE_NAME, (List<string>) modifiedEntityRow[modifiedEntityColumn], secondaryTableInheritanceRootTableName);

            // Two junction table objects count as the same when both key names and the table name
            // match. This keeps duplicates out of the map even if the objects are different
            // instances.
            var junctionTableEqualityComparer = new DynamicEqualityComparer<EntityListJunctionTable>((junctionTable1, junctionTable2) => junctionTable1.PrimaryTableKeyName == junctionTable2.PrimaryTableKeyName && junctionTable1.SecondaryTableKeyName == junctionTable2.SecondaryTableKeyName && junctionTable1.TableName == junctionTable2.TableName);
            if (!_junctionTables.Contains(modifiedEntityColumn.JunctionTable, junctionTableEqualityComparer)) _junctionTables.Add(modifiedEntityColumn.JunctionTable);
         }
      }

      /// <summary>
      /// Builds the history column list and the matching temp-table select list from the same
      /// regular columns, so the two stay aligned position by position.
      /// </summary>
      private void AddHistoryStatementForPrimaryTable(EntityTable entityTable, string tempTableName, string regularColumnNameCsv)
      {
         var historyTableName = entityTable.TableName.ToHistoryString();
         var qualifiedHistoryTableColumnNameCsv = BuildColumnNameCsvForHistoryTable(regularColumnNameCsv, entityTable);
         var qualifiedTempTableColumnNameCsv = BuildColumnNameCsvForTempTable(regularColumnNameCsv, entityTable, historyTableName, tempTableName);

         AddHistoryStatement(historyTableName, tempTableName, qualifiedHistoryTableColumnNameCsv, qualifiedTempTableColumnNameCsv);
      }

      /// <summary>
      /// Does nothing when the history table already has a statement. The optional where clause and
      /// alias are used only by the junction-table callers.
      /// </summary>
      private void AddHistoryStatement(string historyTableName, string tempTableName, string historyTableColumnNameCsv, string tempTableColumnNameCsv, string whereClause = null, string fromTableAlias = "")
      {
         if (_historyStatements.ContainsKey(historyTableName)) return;
         var historyStatement = GenerateInsertHistorySql(historyTableName, tempTableName, historyTableColumnNameCsv, tempTableColumnNameCsv, whereClause, fromTableAlias);
         _historyStatements.Add(historyTableName, historyStatement);
      }

      /// <summary>
      /// Adds no section at all when no statement was registered. Each statement can trigger a
      /// section break, because large scripts can produce many of them.
      /// </summary>
      private void GenerateInsertHistoryStatements(SectionedText script)
      {
         if (!_historyStatements.Any()) return;

         using (var writer = new CodeWriter())
         {
            BeginSection(writer);
            writer.WriteLine();
            writer.WriteLine(BuildComment("----- History -----"));
            foreach (var historyStatement in _historyStatements.Values)
            {
               writer.WriteMultiLine(historyStatement);
               CheckForSectionBreak(writer, script);
            }

            EndSection(writer);
            script.AddSection(writer.ToString());
         }
      }

      /// <summary>
      /// The sequence variable holds the next unused value, so 1 is subtracted before it is stored.
      /// For example, if SequenceData holds 5, the variable starts at 6. Two inserts use 6 and 7
      /// and leave it at 8, and 7 is stored. When no row exists yet, a new SequenceData row is
      /// inserted with positional VALUES in the order table name, then value.
      /// </summary>
      private void GenerateUpsertSequenceTable(CodeWriter writer)
      {
         if (!_sequencedTableNames.Any()) return;

         writer.WriteLine();
         writer.WriteLine(BuildComment("----- Upsert Sequence Table rows -----"));
         foreach (var tableName in _sequencedTableNames)
         {
            var seqVarName = BuildSequenceVariableName(tableName);
            writer.WriteLine("SET {0} = {0} - 1", seqVarName);
            writer.WriteLine($"IF EXISTS(SELECT * FROM SequenceData WHERE SequenceData.TableName = '{tableName}' ) BEGIN");
            writer.BeginIndent();
            writer.WriteLine("UPDATE SequenceData");
            writer.BeginIndent(3);
            writer.WriteLine("SET SequenceValue = {0}", seqVarName);
            writer.BeginIndent(-2);
            writer.WriteLine($"WHERE SequenceData.TableName = '{tableName}'");
            writer.EndIndent();
            writer.EndIndent();
            writer.EndIndent();
            writer.WriteLine("END");
            writer.WriteLine("ELSE BEGIN");
            writer.BeginIndent();
            writer.WriteLine("INSERT SequenceData");
            writer.WriteLine("VALUES ('{0}', {1})", tableName, seqVarName);
            writer.EndIndent();
            writer.WriteLine("END");
         }
      }

      /// <summary>
      /// The value is spliced verbatim after "=", so it can be an expression, a scalar subquery, or
      /// a column followed by a FROM clause.
      /// </summary>
      private static void GenerateInitializeVariableSql(ICodeWriter writer, string entityIdVariableName, string entityIdValue)
      {
         writer.WriteLine("SELECT {0} = {1}", entityIdVariableName, entityIdValue);
      }

      /// <summary>
      /// Writes one component table's INSERT for a row. Its OUTPUT clause copies the inserted
      /// values into the table's temp table, and the statement that later copies them to history is
      /// registered.
      /// </summary>
      private void GenerateInsertTableSql(CodeWriter writer, EntityRow entityRow, EntityTable componentEntityTable, EntityTable inheritanceRootEntityTable, KeyedCollection<string, TableName> systemTableNames)
      {
         // Keeps modified columns whose InheritedFromTableName is empty or equals this component.
         // System and EntityList columns are excluded; EntityList values live in junction tables.
         var modifiedColumnsForComponentEntityTable = entityRow.ModifiedColumnNames.Select(modifiedColumnName => entityRow.EntityTable.Columns[modifiedColumnName]).Where(modifiedEntityColumn => (modifiedEntityColumn.InheritedFromTableName.IsEmpty || modifiedEntityColumn.InheritedFromTableName.Equals(componentEntityTable.TableName)) && !modifiedEntityColumn.IsSystem && modifiedEntityColumn.RelationType != RelationType.EntityList).ToList();
         // A sequence column is added even when unmodified, because its value comes from the
         // sequence variable. SingleOrDefault throws if more than one sequence column belongs to
         // this component.
         var sequenceEntityColumn = entityRow.EntityTable.Columns.SingleOrDefault(entityColumn => entityColumn.DataType == ColumnDataType.Sequence && entityColumn.InheritedFromTableName.Equals(componentEntityTable.TableName));
         if (sequenceEntityColumn != null)
         {
            modifiedColumnsForComponentEntityTable.Add(sequenceEntityColumn);
            // Declares and loads the variable only once per table per section.
            GenerateDeclareSequenceVariableSql(writer, componentEntityTable.TableName.ToString());
         }

         writer.WriteLine(BuildComment($"Insert statements for table {entityRow.EntityTable.TableName} (component table {componentEntityTable.TableName})"));

         // Temp table setup
         var qualifiedTableName = componentEntityTable.TableName.ToBracketedString();
         var tempTableName = BuildTempTableName(componentEntityTable.TableName);
         // Written only the first time this table appears in the generation; later rows reuse the
         // same temp table.
         GenerateCreateTempTableForPrimaryTableSql(writer, qualifiedTableName, tempTableName, componentEntityTable);

         // Temp table insert statement
         writer.WriteLine();

         // Name
         var regularColumnNameCsv = BuildColumnNameCsv(modifiedColumnsForComponentEntityTable);
         var primaryTableColumnNameCsv = BuildColumnNameCsvForPrimaryTable(regularColumnNameCsv, componentEntityTable);
         var outputClauseColumnNameCsv = BuildColumnNameCsvForOutputClause(regularColumnNameCsv, componentEntityTable);
         // The last flag tells BuildColumnValueCsv whether this is the root. A root gets no
         // leading @InheritanceRootId value, but its ObjectId literal and @EventRegistrationId are
         // appended.
         var columnValueCsv = BuildColumnValueCsv(entityRow, componentEntityTable, modifiedColumnsForComponentEntityTable, INHERITANCE_ROOT_ID_VARIABLE_NAME, componentEntityTable.Equals(inheritanceRootEntityTable), systemTableNames);

         // The column list, the output list and the value list must agree in count and order; all
         // three are built from the same column list and the SystemColumnUsage table.
         GenerateInsertEntityPrimaryTableSql(writer, componentEntityTable, inheritanceRootEntityTable, tempTableName, primaryTableColumnNameCsv, outputClauseColumnNameCsv, columnValueCsv);

         // For a derived table, get the primary key value just inserted into the root inherited table and store it for other child table inserts.
         if ((!componentEntityTable.IsChild || componentEntityTable.IsDerived) && componentEntityTable.Equals(inheritanceRootEntityTable))
         {
            // This is OK as long as we guarantee that it is not another INSERT with an UPDATE trigger underneath
            GenerateInitializeVariableSql(writer, INHERITANCE_ROOT_ID_VARIABLE_NAME, "SCOPE_IDENTITY()");
         }

         // When the root is a non-derived child, @InheritanceRootId is not reassigned here; later
         // components use whatever value it already holds.
         writer.WriteLine();

         // Increment the sequence value for next time.
         if (sequenceEntityColumn != null)
         {
            // Incremented after each insert, so the next row inserted into this table in the same
            // section takes the next number.
            GenerateIncrementSequenceVariableSql(writer, componentEntityTable.TableName.ToString());
         }

         // Registers history for this table only if it has none yet; otherwise the existing
         // statement already covers this row through the shared temp table.
         AddHistoryStatementForPrimaryTable(componentEntityTable, tempTableName, regularColumnNameCsv);
      }

      private void GenerateUpdateTableSql(CodeWriter writer, EntityRow entityRow, EntityTable componentEntityTable, EntityTable inheritanceRootEntityTable, KeyedCollection<string, TableName> systemTableNames)
      {
         var isInheritanceRoot = componentEntityTable.Equals(inheritanceRootEntityTable);
         // @InheritanceRootId is looked up from the ObjectId only for a root that is not a
         // non-derived child and not a child-list table.
         if (isInheritanceRoot && (!componentEntityTable.IsChild || componentEntityTable.IsDerived) && !componentEntityTable.IsChildList)
         {
            writer.WriteLine(GenerateInitializeVariableForUpdateSql(entityRow, inheritanceRootEntityTable.TableName));
         }

         var modifiedEntityColumns = (from modifiedColumnName in entityRow.ModifiedColumnNames
                                      select entityRow.EntityTable.Columns[modifiedColumnName]
            into modifiedColumn
                                      where (modifiedColumn.InheritedFromTableName.IsEmpty || modifiedColumn.InheritedFromTableName.Equals(componentEntityTable.TableName))
                                            && modifiedColumn.RelationType != RelationType.EntityList
                                      select modifiedColumn).ToList();

         // Components other than the root with no modified columns of their own are skipped. The
         // root always gets an UPDATE, because its SET list always includes EventRegistrationId,
         // which keeps the change recorded in history.
         if (modifiedEntityColumns.IsEmpty() && !isInheritanceRoot) return;

         writer.WriteLine(BuildComment($"Update statements for table {entityRow.EntityTable.TableName} (component table {componentEntityTable.TableName})"));

         // Temp table setup
         var qualifiedTableName = componentEntityTable.TableName.ToBracketedString();
         var tempTableName = BuildTempTableName(componentEntityTable.TableName);
         // The temp table is created before the UPDATE because its OUTPUT clause writes into it.
         GenerateCreateTempTableForPrimaryTableSql(writer, qualifiedTableName, tempTableName, componentEntityTable);

         // Update entity (primary) table
         writer.WriteLine();
         if (!isInheritanceRoot)
         {
            // Loads the root row's ObjectId and TimeStamp into variables, because a derived
            // table's OUTPUT clause reads them from variables rather than from the pseudo table.
            writer.WriteLine(GenerateInitializeVariablesForHistorySql(inheritanceRootEntityTable.TableName.ToBracketedString(), INHERITANCE_ROOT_ID_VARIABLE_NAME));
         }

         writer.WriteLine("UPDATE {0}", qualifiedTableName);
         writer.BeginIndent(3);
         GenerateUpdateSetNameValuePairs(writer, entityRow, modifiedEntityColumns, isInheritanceRoot, systemTableNames);
         writer.EndIndent();

         // Name
         var regularColumnNameCsv = BuildColumnNameCsv(entityRow.EntityTable.Columns.Where(entityColumn => !entityColumn.IsSystem && entityColumn.InheritedFromTableName.Equals(componentEntityTable.TableName)).ToList());
         var outputClauseColumnNameCsv = BuildColumnNameCsvForOutputClause(regularColumnNameCsv, componentEntityTable);

         GenerateOutputClause(writer, componentEntityTable, tempTableName, outputClauseColumnNameCsv, entityRow.Operation);

         writer.BeginIndent(1);
         // A root is matched by its ObjectId as text, and other components by their Id expression
         // equal to @InheritanceRootId.
         var whereColumns = new List<DatabaseValue>
         {
            isInheritanceRoot ? new DatabaseValue(EntityColumn.ObjectIdColumnName, DatabaseValueType.Text, entityRow.ObjectId) : new DatabaseValue(EntityColumn.IdColumnName, DatabaseValueType.Expression, INHERITANCE_ROOT_ID_VARIABLE_NAME)
         };

         writer.Write(GenerateWhereClause(whereColumns, false));
         writer.EndIndent();
         writer.WriteLine();

         // Uses the full column list built above, so history rows for updates contain every column
         // of the component.
         AddHistoryStatementForPrimaryTable(componentEntityTable, tempTableName, regularColumnNameCsv);
      }

      /// <summary>
      /// Prepares one component table's DELETE. The temp table is created immediately in the main
      /// writer, so it exists before the deferred DELETE's OUTPUT INTO runs, possibly in an earlier
      /// section. The DELETE text goes into a separate writer and is pushed onto the shared pending
      /// statement.
      /// </summary>
      private void GenerateDeleteTableSql(CodeWriter writer, EntityRow entityRow, EntityTable componentEntityTable, EntityTable inheritanceRootEntityTable, PendingDeleteSqlStatement pendingDeleteSqlStatement)
      {
         using (var deleteSqlStatement = new CodeWriter())
         {
            // Starts the deferred text at the main writer's current indentation; the matching
            // EndIndent is at the end of this block.
            deleteSqlStatement.BeginIndent(writer.Indent);
            var isInheritanceRoot = componentEntityTable.Equals(inheritanceRootEntityTable);

            // Temp table setup
            var qualifiedTableName = componentEntityTable.TableName.ToBracketedString();
            var tempTableName = BuildTempTableName(componentEntityTable.TableName);
            GenerateCreateTempTableForPrimaryTableSql(writer, qualifiedTableName, tempTableName, componentEntityTable);
            deleteSqlStatement.WriteLine();
            if (isInheritanceRoot)
            {
               if (!componentEntityTable.IsChild || componentEntityTable.IsDerived)
               {
                  // For the root, the variable initialization is stored on the pending statement
                  // rather than in the DELETE text, so the caller can write it once before all of
                  // that row's DELETEs.
                  pendingDeleteSqlStatement.InitializeIdVariableSqlStatement = GenerateInitializeVariableForUpdateSql(entityRow, inheritanceRootEntityTable.TableName);
               }
            }
            else
            {
               // Components other than the root load the root row's ObjectId and TimeStamp for the
               // derived OUTPUT clause, using @InheritanceRootId set by the root's initialization.
               deleteSqlStatement.WriteLine(GenerateInitializeVariablesForHistorySql(inheritanceRootEntityTable.TableName.ToBracketedString(), INHERITANCE_ROOT_ID_VARIABLE_NAME));
            }

            // DeleteSqlStatement Entity (primary) table
            deleteSqlStatement.WriteLine("DELETE {0}", qualifiedTableName);

            // Name
            var regularColumnNameCsv = BuildColumnNameCsv(entityRow.EntityTable.Columns.Where(entityColumn => !entityColumn.IsSystem && entityColumn.InheritedFromTableName.Equals(componentEntityTable.TableName)).ToList());
            var outputClauseColumnNameCsv = BuildColumnNameCsvForOutputClause(regularColumnNameCsv, componentEntityTable);
            GenerateOutputClause(deleteSqlStatement, componentEntityTable, tempTableName, outputClauseColumnNameCsv, entityRow.Operation);
            deleteSqlStatement.BeginIndent(1);
            // Every component, including the root, is matched on the root's Id column against
            // @InheritanceRootId.
            deleteSqlStatement.WriteLine("WHERE [{0}] = {1}", inheritanceRootEntityTable.IdName, INHERITANCE_ROOT_ID_VARIABLE_NAME);
            deleteSqlStatement.EndIndent();
            deleteSqlStatement.WriteLine();
            deleteSqlStatement.EndIndent();

            // Table names are kept unique per row because the caller turns constraint checking off
            // and on for each name.
            if (!pendingDeleteSqlStatement.TableNames.Contains(componentEntityTable.TableName)) pendingDeleteSqlStatement.TableNames.Add(componentEntityTable.TableName);
            pendingDeleteSqlStatement.DeleteSqlStatements.Push(deleteSqlStatement.ToString());

            // Still registered now, even though the DELETE is written later, because history is
            // only written after all deletes.
            AddHistoryStatementForPrimaryTable(componentEntityTable, tempTableName, regularColumnNameCsv);
         }
      }

      private static string GenerateInitializeVariableForUpdateSql(EntityRow entityRow, TableName inheritanceRootTableName)
      {
         using (var writer = new CodeWriter())
         {
            GenerateInitializeVariableSql(writer, INHERITANCE_ROOT_ID_VARIABLE_NAME, BuildObjectIdToIdColumn(inheritanceRootTableName.ToBracketedString(), entityRow.ObjectId));
            return writer.ToString();
         }
      }

      /// <summary>
      /// Replaces the junction rows of one primary row. All its rows are deleted, then one row is
      /// inserted for each listed client id, and both steps are output into the temp table with
      /// 'Delete' or 'Insert'. The history filter skips any pair that appears with both operations.
      /// For example, changing the list from {X,Y} to {Y,Z} records only X as deleted and Z as
      /// inserted.
      /// </summary>
      private void GenerateModifyJunctionTableSql(CodeWriter writer, EntityListJunctionTable junctionTable, string primaryTableIdVariableName, IEnumerable<string> secondaryTableClientIds, TableName secondaryTableInheritanceRootTableName)
      {
         writer.WriteLine(BuildComment($"Modify junction table for {junctionTable.SecondaryTableKeyName.RemoveLast(EntityColumn.IdColumnName)}"));

         var qualifiedTableName = junctionTable.TableName.ToBracketedString();
         var historyTableName = junctionTable.TableName.ToHistoryString();
         var tempTableName = BuildTempTableName(junctionTable.TableName);
         // For example, key names AId and BId give "[AId], [BId]"; both replaces below depend on
         // each column being bracketed.
         var regularColumnNameCsv = $"[{junctionTable.PrimaryTableKeyName}], [{junctionTable.SecondaryTableKeyName}]";

         // Temp table setup
         if (GenerateCreateTempTableSql(writer, qualifiedTableName, tempTableName))
         {
            // A temp table copied from a junction table has no operation column, so one is added
            // once, when the table is first created.
            writer.WriteLine("ALTER TABLE #{0} ADD [{1}] [nvarchar](max) NULL", tempTableName, EntityColumn.OperationColumnName);
         }

         // Delete all the junction table records
         writer.WriteLine("DELETE {0}", qualifiedTableName);
         // Prefixes every bracketed column with the pseudo table, so "[AId], [BId]" becomes
         // "DELETED.[AId], DELETED.[BId]", followed by the operation as a text literal.
         var outputClauseColumnNameCsv = $"{regularColumnNameCsv.Replace("[", "DELETED.[")}, '{RowOperation.Delete}'";
         var intoClauseColumnNameCsv = $"{regularColumnNameCsv}, [{EntityColumn.OperationColumnName}]";
         GenerateOutputClauseSql(writer, tempTableName, outputClauseColumnNameCsv, intoClauseColumnNameCsv);
         writer.BeginIndent(1);
         writer.WriteLine("WHERE [{0}] = {1}", junctionTable.PrimaryTableKeyName, primaryTableIdVariableName);
         writer.EndIndent();
         writer.WriteLine();

         // Now insert the new junction table records
         if (secondaryTableClientIds != null)
         {
            // Each client id becomes its own INSERT with its own OUTPUT clause.
            foreach (var secondaryTableClientId in secondaryTableClientIds)
            {
               writer.WriteLine("INSERT {0}", qualifiedTableName);

               outputClauseColumnNameCsv = $"{regularColumnNameCsv.Replace("[", "INSERTED.[")}, '{RowOperation.Insert}'";
               intoClauseColumnNameCsv = $"{regularColumnNameCsv}, [{EntityColumn.OperationColumnName}]";
               GenerateOutputClauseSql(writer, tempTableName, outputClauseColumnNameCsv, intoClauseColumnNameCsv);

               // The client id is mapped to an object id, and that object id to the database Id by
               // a subquery on the secondary table's inheritance root.
               var secondaryTableObjectId = IdentifierMapService.Current.GetObjectId(secondaryTableClientId);
               var secondaryTableIdValue = BuildObjectIdToIdColumn(secondaryTableInheritanceRootTableName.ToBracketedString(), secondaryTableObjectId);
               writer.WriteLine("VALUES ({0}, {1})", primaryTableIdVariableName, secondaryTableIdValue);
            }

            writer.WriteLine();
         }

         // Update History Table
         const string tempTableAlias = "TT1";
         var historyTableColumnNameCsv = regularColumnNameCsv + $", [{EntityColumn.OperationColumnName}], [{EntityColumn.WrittenByEventRegistrationIdColumnName}]";
         // The last temp-table value is the @EventRegistrationId variable, which fills the
         // WrittenByEventRegistrationId history column.
         var tempTableColumnNameCsv = $"{regularColumnNameCsv}, [{EntityColumn.OperationColumnName}], @EventRegistrationId";
         // Compares each temp row (TT1) with other temp rows (TT2) for the same pair; a pair with
         // any row of the other operation is not copied to history.
         var whereClause = $"NOT EXISTS(SELECT * FROM #{tempTableName} TT2 WHERE TT2.{junctionTable.PrimaryTableKeyName} = {tempTableAlias}.{junctionTable.PrimaryTableKeyName} AND TT2.{junctionTable.SecondaryTableKeyName} = {tempTableAlias}.{junctionTable.SecondaryTableKeyName} AND TT2.{EntityColumn.OperationColumnName} <> {tempTableAlias}.{EntityColumn.OperationColumnName})";
         AddHistoryStatement(historyTableName, tempTableName, historyTableColumnNameCsv, tempTableColumnNameCsv, whereClause, tempTableAlias);
      }

      /// <summary>
      /// Removes every junction row whose secondary key equals the given variable and records the
      /// removals in the temp table. It inserts nothing. It builds the same history statement as
      /// GenerateModifyJunctionTableSql, so whichever registers first serves both.
      /// </summary>
      private void GenerateDeleteJunctionTableBySecondaryKeySql(CodeWriter writer, EntityListJunctionTable junctionTable, string secondaryTableIdVariableName)
      {
         writer.WriteLine(BuildComment($"Remove records from junction table by secondary key for {junctionTable.SecondaryTableKeyName.RemoveLast(EntityColumn.IdColumnName)}"));

         var qualifiedTableName = junctionTable.TableName.ToBracketedString();
         var historyTableName = junctionTable.TableName.ToHistoryString();
         var tempTableName = BuildTempTableName(junctionTable.TableName);
         var regularColumnNameCsv = $"[{junctionTable.PrimaryTableKeyName}], [{junctionTable.SecondaryTableKeyName}]";

         // Temp table setup
         if (GenerateCreateTempTableSql(writer, qualifiedTableName, tempTableName))
         {
            writer.WriteLine("ALTER TABLE #{0} ADD [{1}] [nvarchar](max) NULL", tempTableName, EntityColumn.OperationColumnName);
         }

         // Delete all the junction table records
         writer.WriteLine("DELETE {0}", qualifiedTableName);
         var outputClauseColumnNameCsv = $"{regularColumnNameCsv.Replace("[", "DELETED.[")}, '{RowOperation.Delete}'";
         var intoClauseColumnNameCsv = $"{regularColumnNameCsv}, [{EntityColumn.OperationColumnName}]";
         GenerateOutputClauseSql(writer, tempTableName, outputClauseColumnNameCsv, intoClauseColumnNameCsv);
         writer.BeginIndent(1);
         // Matches on the secondary key, unlike GenerateModifyJunctionTableSql, so links from
         // every primary row to this row are removed.
         writer.WriteLine("WHERE [{0}] = {1}", junctionTable.SecondaryTableKeyName, secondaryTableIdVariableName);
         writer.EndIndent();
         writer.WriteLine();

         // Update History Table
         const string tempTableAlias = "TT1";
         var historyTableColumnNameCsv = regularColumnNameCsv + $", [{EntityColumn.OperationColumnName}], [{EntityColumn.WrittenByEventRegistrationIdColumnName}]";
         var tempTableColumnNameCsv = $"{regularColumnNameCsv}, [{EntityColumn.OperationColumnName}], @EventRegistrationId";
         var whereClause = $"NOT EXISTS(SELECT * FROM #{tempTableName} TT2 WHERE TT2.{junctionTable.PrimaryTableKeyName} = {tempTableAlias}.{junctionTable.PrimaryTableKeyName} AND TT2.{junctionTable.SecondaryTableKeyName} = {tempTableAlias}.{junctionTable.SecondaryTableKeyName} AND TT2.{EntityColumn.OperationColumnName} <> {tempTableAlias}.{EntityColumn.OperationColumnName})";
         AddHistoryStatement(historyTableName, tempTableName, historyTableColumnNameCsv, tempTableColumnNameCsv, whereClause, tempTableAlias);
      }

      /// <summary>
      /// Writes a check that raises an error when the table's row count differs from
      /// expectedRowCount; qualifiedTableName is used verbatim, so it must already be bracketed.
      /// </summary>
      public static void GenerateIntegrityCheckSql(CodeWriter writer, string qualifiedTableName, int expectedRowCount)
      {
         writer.WriteLine("IF (SELECT COUNT(*) FROM {0}) <> {1} BEGIN", qualifiedTableName, expectedRowCount);
         writer.BeginIndent();
         writer.WriteLine("RAISERROR (N'Integrity Error in table {0}: the number of records in the table does not equal to the number of entries defined.', 18, 1)", qualifiedTableName);
         writer.EndIndent();
         writer.WriteLine("END");
      }

      /// <summary>
      /// Column names are used verbatim, and the trailing separator is removed at the end. For
      /// example, ["[A]", "[B]"] and "[dbo].[T]" give "SELECT [A], [B]" followed by a FROM line.
      /// </summary>
      public static string GenerateSelectSingleTableWithColumnsSql(string qualifiedTableName, IEnumerable<string> columnNames)
      {
         using (var writer = new CodeWriter())
         {
            var columnNameCsv = new StringBuilder();
            columnNameCsv.Append("SELECT ");
            foreach (var columnName in columnNames)
            {
               columnNameCsv.AppendFormat("{0}, ", columnName);
            }

            writer.WriteLine(columnNameCsv.ToString().RemoveLast(", "));
            writer.BeginIndent(2);
            writer.WriteLine("FROM {0}", qualifiedTableName);
            writer.EndIndent(1);
            return writer.ToString();
         }
      }

      /// <summary>
      /// Writes INSERT, the column list, the OUTPUT clause and VALUES, in the order T-SQL requires
      /// when OUTPUT is used with INSERT ... VALUES.
      /// </summary>
      private static void GenerateInsertEntityPrimaryTableSql(CodeWriter writer, EntityTable entityTable, EntityTable inheritanceRootEntityTable, string tempTableName, string primaryTableColumnNameCsv, string outputClauseColumnNameCsv, string columnValueCsv)
      {
         if (entityTable.IsDerived)
         {
            // Derived tables read ObjectId and TimeStamp into variables from the root row first,
            // because their OUTPUT clause takes those values from the variables.
            writer.WriteLine(GenerateInitializeVariablesForHistorySql(inheritanceRootEntityTable.TableName.ToBracketedString(), INHERITANCE_ROOT_ID_VARIABLE_NAME));
         }

         writer.WriteLine("INSERT {0}", entityTable.TableName.ToBracketedString());
         writer.BeginIndent(7);
         writer.WriteLine("({0})", primaryTableColumnNameCsv);
         GenerateOutputClause(writer, entityTable, tempTableName, outputClauseColumnNameCsv, RowOperation.Insert);
         writer.EndIndent();
         writer.WriteLine("VALUES ({0})", columnValueCsv);
      }

      /// <summary>
      /// Builds the OUTPUT list from the INSERTED or DELETED pseudo table, and the INTO list with
      /// the same columns for the temp table, then appends the operation, ObjectId and TimeStamp
      /// values.
      /// </summary>
      private static void GenerateOutputClause(CodeWriter writer, EntityTable entityTable, string tempTableName, string columnNameCsv, RowOperation operation)
      {
         // Columns in the OUTPUT clause refer to the DELETED or INSERTED pseudo table
         var sourceTable = operation == RowOperation.Delete ? "DELETED" : "INSERTED";
         // Every "[" gets the pseudo table prefix; for example, "[Id], [Name]" on an insert
         // becomes "INSERTED.[Id], INSERTED.[Name]".
         var outputClauseColumnNameCsv = columnNameCsv.Replace("[", sourceTable + ".[");
         var intoClauseColumnNameCsv = columnNameCsv;

         // A non-derived child entity uses its parent's Id instead of its own Id
         if (entityTable.IsChild && !entityTable.IsDerived && columnNameCsv.Contains("[" + EntityColumn.IdColumnName + "]"))
         {
            // For example, with a parent table named Order, INSERTED.[Id] becomes
            // INSERTED.[OrderId]; the INTO list still names [Id], so the parent's key fills the
            // temp table's Id.
            outputClauseColumnNameCsv = outputClauseColumnNameCsv.Replace("[" + EntityColumn.IdColumnName + "]", $"[{entityTable.ParentEntityTable.TableName.Name}Id]");
         }

         if (entityTable.IsDerived)
         {
            // Derived rows take ObjectId and TimeStamp from variables loaded from the root row,
            // and the operation is written as a text literal such as 'Insert'.
            outputClauseColumnNameCsv += $", '{operation}', @{EntityColumn.ObjectIdColumnName}, @{EntityColumn.TimeStampColumnName}";
            intoClauseColumnNameCsv += $", [{EntityColumn.OperationColumnName}], [{EntityColumn.ObjectIdColumnName}], [{EntityColumn.TimeStampColumnName}]";
         }
         else
         {
            // Tables that are not derived take TimeStamp straight from the pseudo table; the temp
            // table's TimeStamp column was rebuilt by GenerateCreateTempTableForPrimaryTableSql
            // for this.
            outputClauseColumnNameCsv += $", '{operation}', {sourceTable}.[{EntityColumn.TimeStampColumnName}]";
            intoClauseColumnNameCsv += $", [{EntityColumn.OperationColumnName}], [{EntityColumn.TimeStampColumnName}]";
         }

         GenerateOutputClauseSql(writer, tempTableName, outputClauseColumnNameCsv, intoClauseColumnNameCsv);
      }

      /// <summary>
      /// The OUTPUT and INTO lists must have the same number of entries in the same order.
      /// </summary>
      private static void GenerateOutputClauseSql(CodeWriter writer, string tempTableName, string outputClauseColumnNameCsv, string intoClauseColumnNameCsv)
      {
         writer.WriteLine("OUTPUT {0}", outputClauseColumnNameCsv);
         writer.BeginIndent(2);
         writer.WriteLine("INTO #{0} ({1})", tempTableName, intoClauseColumnNameCsv);
         writer.EndIndent();
      }

      /// <summary>
      /// Returns the text of an INSERT into the history table, selecting from the #temp table with
      /// an optional alias and where clause.
      /// </summary>
      private static string GenerateInsertHistorySql(string historyTableName, string tempTableName, string historyTableColumnNameCsv, string tempTableColumnNameCsv, string whereClause, string fromTableAlias)
      {
         using (var writer = new CodeWriter())
         {
            writer.WriteLine("INSERT {0}", historyTableName);
            writer.BeginIndent(7);
            writer.WriteLine("({0})", historyTableColumnNameCsv);
            writer.WriteLine("SELECT {0}", tempTableColumnNameCsv);
            writer.BeginIndent(2);
            writer.WriteLine("FROM #{0} {1}", tempTableName, fromTableAlias);

            if (whereClause != null)
            {
               writer.BeginIndent(-1);
               writer.WriteLine("WHERE {0}", whereClause);
               writer.EndIndent();
            }

            writer.EndIndent();
            writer.EndIndent();
            return writer.ToString();
         }
      }

      private static void GenerateEventEntries(CodeWriter writer)
      {
         writer.WriteLine(BuildComment("DMU Event Initialization"));
         GenerateInsertEventProcess(writer);
         GenerateInitializeVariableSql(writer, BuildSqlVariableName("EventProcessId"), "SCOPE_IDENTITY()");
         GenerateInsertEventRegistration(writer, true);
         GenerateInitializeVariableSql(writer, EVENT_REGISTRATION_ID_VARIABLE_NAME, "SCOPE_IDENTITY()");
      }

      /// <summary>
      /// Every date and time column gets GETDATE() and IsComplete gets 1. The process column and
      /// its value are both added only when withEventProcessId is true, so the two lists stay
      /// aligned.
      /// </summary>
      private static void GenerateInsertEventRegistration(CodeWriter writer, bool withEventProcessId)
      {
         writer.WriteLine($"INSERT [{DatabaseInfo.DefaultSchemaName}].[EventRegistration]");
         writer.BeginIndent(7);
         writer.Write("(");
         if (withEventProcessId)
         {
            writer.Write("[EventProcessId], ");
         }

         writer.WriteLine("[EffectiveDate], [AddedTime], [ExecutedDate], [ExecutionStartTime], [ExecutionEndTime], [IsComplete])");
         writer.EndIndent();
         writer.Write("VALUES (");
         if (withEventProcessId)
         {
            writer.Write("{0}EventProcessId, ", ParameterPrefix);
         }

         writer.WriteLine("GETDATE(), GETDATE(), GETDATE(), GETDATE(), GETDATE(), 1)");
      }

      private static void GenerateInsertEventProcess(CodeWriter writer)
      {
         writer.WriteLine($"INSERT [{DatabaseInfo.DefaultSchemaName}].[EventProcess]");
         writer.BeginIndent(7);
         writer.WriteLine("([Name], [EventRegistrationId])");
         writer.EndIndent();
         writer.WriteLine("VALUES('{0}', {1}EventRegistrationId)", DMU_PROCESS_NAME, ParameterPrefix);
      }

      /// <summary>
      /// Adjusts a new temp table's columns for OUTPUT INTO, and does nothing if the temp table
      /// already existed. Either way, the temp table ends with nullable operation and TimeStamp
      /// columns that can be written explicitly. Derived tables also gain an ObjectId column, and
      /// other tables drop their copied TimeStamp before re-adding it as varbinary.
      /// </summary>
      private void GenerateCreateTempTableForPrimaryTableSql(CodeWriter writer, string qualifiedTableName, string tempTableName, EntityTable entityTable)
      {
         if (!GenerateCreateTempTableSql(writer, qualifiedTableName, tempTableName)) return;

         // Make temp table columns adjustments
         writer.WriteLine(entityTable.IsDerived
                             ? $"ALTER TABLE #{tempTableName} ADD [{EntityColumn.ObjectIdColumnName}] [nvarchar](max) NULL"
                             : $"ALTER TABLE #{tempTableName} DROP COLUMN [{EntityColumn.TimeStampColumnName}]");

         writer.WriteLine($"ALTER TABLE #{tempTableName} ADD [{EntityColumn.OperationColumnName}] [nvarchar](max) NULL");
         writer.WriteLine($"ALTER TABLE #{tempTableName} ADD [{EntityColumn.TimeStampColumnName}] [varbinary](max) NULL");
      }

      /// <summary>
      /// Returns true only when the temp table is created now, so callers can add extra columns
      /// exactly once. WHERE 0&lt;&gt;0 copies only the column layout. Because the SELECT INTO
      /// contains a UNION, SQL Server does not carry an IDENTITY property into the temp table, so
      /// OUTPUT can write explicit Id values.
      /// </summary>
      private bool GenerateCreateTempTableSql(CodeWriter writer, string qualifiedTableName, string tempTableName)
      {
         if (_createdTempTableNames.Contains(tempTableName)) return false;

         writer.WriteLine();
         writer.WriteLine("SELECT * INTO #{0} FROM {1} WHERE 0<>0 UNION ALL SELECT TOP(1) * FROM {1} WHERE 0<>0", tempTableName, qualifiedTableName);
         _createdTempTableNames.Add(tempTableName);
         return true;
      }

      /// <summary>
      /// on=false writes NOCHECK; on=true writes WITH CHECK CHECK, which also validates existing
      /// rows.
      /// </summary>
      private static void GenerateChangeTableConstraintSql(ICodeWriter writer, string qualifiedTableName, bool on)
      {
         var checkOnOrOff = on ? "WITH CHECK CHECK" : "NOCHECK";
         writer.WriteLine("ALTER TABLE {0} {1} CONSTRAINT ALL", qualifiedTableName, checkOnOrOff);
      }

      /// <summary>
      /// Writes the UPDATE's SET list. The root's first line sets EventRegistrationId; a
      /// component's first line is its first modified column. Currency columns set both the amount
      /// and the definition reference. Entity, Enumeration and DerivedChild relations are set to
      /// the referenced row's Id, or NULL. Other relation types write nothing.
      /// </summary>
      private static void GenerateUpdateSetNameValuePairs(CodeWriter writer, EntityRow entityRow, List<EntityColumn> modifiedEntityColumns, bool isInheritanceRoot, KeyedCollection<string, TableName> systemTableNames)
      {
         writer.BeginRepeat(",");
         writer.Write("SET ");
         if (isInheritanceRoot)
         {
            // For the inheritance root, write out the EventRegistrationId housekeeping column.
            writer.WriteLine($"[{EntityColumn.EventRegistrationIdColumnName}] = {ParameterPrefix}EventRegistrationId,");
            writer.BeginIndent(4);
         }

         foreach (var modifiedEntityColumn in modifiedEntityColumns)
         {
            switch (modifiedEntityColumn.DataType)
            {
               case ColumnDataType.Currency:
                  // The currency definition's Id is found through a subquery on the system
                  // currency definition table, using the object id mapped from the definition's
                  // client id.
                  var currencyDefinitionTableName = systemTableNames[EntityTable.CurrencyDefinitionTableName];
                  var currency = (Currency) entityRow[modifiedEntityColumn];
                  var definitionValueVariableName = BuildObjectIdToIdColumn(currencyDefinitionTableName.ToBracketedString(), IdentifierMapService.Current.GetObjectId(currency.DefinitionClientId));
                  writer.WriteLine(BuildSetNameValuePair(modifiedEntityColumn.CurrencyDefinitionColumnName, DatabaseValueType.Expression, definitionValueVariableName));
                  writer.WriteLine(BuildSetNameValuePair(modifiedEntityColumn.InternalColumnName, DatabaseValue.ConvertColumnDataType(modifiedEntityColumn.DataType), currency.Amount));
                  break;
               case ColumnDataType.Relation:
                  switch (modifiedEntityColumn.RelationType)
                  {
                     case RelationType.Entity:
                     case RelationType.Enumeration:
                     case RelationType.DerivedChild:
                        // A null object id leaves valueExpression null, which
                        // BuildSetNameValuePair writes as the null expression.
                        var objectId = (string) entityRow[modifiedEntityColumn];
                        string valueExpression = null;
                        if (objectId != null)
                        {
                           // Look up the id of the referenced row by its object id.
                           var referencedEntityTable = entityRow.EntityTable.FindEntityTable(modifiedEntityColumn.RelatedTableName);
                           // The referenced Id is looked up in the referenced table's inheritance
                           // root, or in the related table itself when it has none.
                           var inheritanceRootTableName = referencedEntityTable.InheritanceRootEntityTable == null ? modifiedEntityColumn.RelatedTableName : referencedEntityTable.InheritanceRootEntityTable.TableName;
                           valueExpression = BuildObjectIdToIdColumn(inheritanceRootTableName.ToBracketedString(), IdentifierMapService.Current.GetObjectId(objectId));
                        }

                        writer.WriteLine(BuildSetNameValuePair(modifiedEntityColumn.InternalColumnName, DatabaseValueType.Expression, valueExpression));
                        break;
                  }

                  break;
               default:
                  writer.WriteLine(BuildSetNameValuePair(modifiedEntityColumn.InternalColumnName, DatabaseValue.ConvertColumnDataType(modifiedEntityColumn.DataType), entityRow[modifiedEntityColumn]));
                  break;
            }

            // First() is compared by reference, so only the first column opens the indent. The
            // indent opened here or at the root's SET line is closed once after the loop. A
            // component always has at least one column here, because an empty component list
            // returns early in GenerateUpdateTableSql.
            if (!isInheritanceRoot && modifiedEntityColumn == modifiedEntityColumns.First())
            {
               // Since we don't write out the EventRegistrationId, we manually invoke a BeginIndent
               writer.BeginIndent(4);
            }
         }

         writer.EndIndent();
         writer.EndRepeat();
      }

      /// <summary>
      /// A null value becomes the null expression without adorning; any other value is formatted by
      /// AdornValue for its type. Each pair ends with a comma.
      /// </summary>
      private static string BuildSetNameValuePair(string columnName, DatabaseValueType columnType, object columnValue)
      {
         var value = columnValue == null ? DatabaseValue.NullExpression : AdornValue(columnType, columnValue);
         return $"[{columnName}] = {value},";
      }

      /// <summary>
      /// Returns an empty string for a variable already declared in this generation, so callers
      /// write a blank line instead of a second DECLARE. Any comment is appended as a SQL line
      /// comment.
      /// </summary>
      private string GenerateDeclareVariable(string variableName, string variableType, string comment = null)
      {
         if (_createdEntityIdVariableNames.Contains(variableName)) return string.Empty;

         var sql = GenerateDeclareVariableSql(variableName, variableType);
         if (!string.IsNullOrEmpty(comment)) sql += $" -- {comment}";
         _createdEntityIdVariableNames.Add(variableName);
         return sql;
      }

      private static string GenerateDeclareVariableSql(string variableName, string variableType)
      {
         return $"DECLARE {variableName} {variableType}";
      }

      /// <summary>
      /// Returns a SELECT that loads the ObjectId and TimeStamp variables from the row of the given
      /// table whose Id equals the given variable.
      /// </summary>
      private static string GenerateInitializeVariablesForHistorySql(string tableName, string entityIdVariableName)
      {
         return $@"SELECT {ParameterPrefix}{EntityColumn.ObjectIdColumnName} = [{EntityColumn.ObjectIdColumnName}], {ParameterPrefix}{EntityColumn.TimeStampColumnName} = [{EntityColumn.TimeStampColumnName}] FROM {tableName} WHERE [{EntityColumn.IdColumnName}] = {entityIdVariableName}";
      }

      /// <summary>
      /// Dots are not valid in a variable name, so for example "Sales.Order" becomes the parameter
      /// prefix plus "Sales_Order_Seq".
      /// </summary>
      private static string BuildSequenceVariableName(string tableName)
      {
         return $"{ParameterPrefix}{tableName.Replace('.', '_')}_Seq";
      }

      private static string BuildSqlVariableName(string variableNameCore)
      {
         return "@" + variableNameCore;
      }

      /// <summary>
      /// Declares and loads one table's sequence variable at most once per section. It starts at
      /// the stored value plus 1. When SequenceData has no row for the table, the SELECT assigns
      /// nothing, the variable stays NULL and is set to 1.
      /// </summary>
      private void GenerateDeclareSequenceVariableSql(CodeWriter writer, string tableName)
      {
         if (_sequencedTableNames.Contains(tableName)) return;

         var seqVarName = BuildSequenceVariableName(tableName);
         writer.WriteLine("DECLARE {0} INT", seqVarName);
         writer.WriteLine($"SELECT {seqVarName} = SequenceData.SequenceValue + 1 FROM SequenceData WHERE SequenceData.TableName = '{tableName}'");
         writer.WriteLine("IF {0} IS NULL BEGIN", seqVarName);
         writer.BeginIndent();
         writer.WriteLine("SET {0} = 1", seqVarName);
         writer.EndIndent();
         writer.WriteLine("END");
         writer.WriteLine();
         _sequencedTableNames.Add(tableName);
      }

      /// <summary>
      /// Written after each insert that used the sequence, so the variable always holds the next
      /// unused value.
      /// </summary>
      private static void GenerateIncrementSequenceVariableSql(CodeWriter writer, string tableName)
      {
         writer.WriteLine("SET {0} = {0} + 1", BuildSequenceVariableName(tableName));
         writer.WriteLine();
      }

      /// <summary>
      /// Returns a query for all secondary keys linked to one primary row; the primary key is
      /// passed as the ParentId parameter with the parameter prefix.
      /// </summary>
      internal static string GenerateSelectJunctionTableSql(EntityListJunctionTable entityListJunctionTable)
      {
         using (var writer = new CodeWriter())
         {
            writer.WriteLine("SELECT [{0}] ", entityListJunctionTable.SecondaryTableKeyName);
            writer.WriteLine("  FROM {0} ", entityListJunctionTable.TableName.ToBracketedString());
            writer.WriteLine(" WHERE [{1}] = {0}ParentId ", ParameterPrefix, entityListJunctionTable.PrimaryTableKeyName);
            return writer.ToString();
         }
      }

      /// <summary>
      /// Uses the default Id column name; use the three-argument overload when the table's key
      /// column differs.
      /// </summary>
      private static string BuildObjectIdToIdColumn(string tableName, string objectId)
      {
         return BuildObjectIdToIdColumn(tableName, EntityColumn.IdColumnName, objectId);
      }

      /// <summary>
      /// Returns a scalar subquery for a row's Id by its object id. For example, "[dbo].[T]", "Id"
      /// and "abc" give "(SELECT [dbo].[T].[Id] FROM [dbo].[T] WHERE [dbo].[T].[&lt;object id
      /// column&gt;] = 'abc')". In T-SQL the subquery yields NULL when no row matches.
      /// </summary>
      private static string BuildObjectIdToIdColumn(string tableName, string idName, string objectId)
      {
         return string.Format("(SELECT {0}.[" + idName + "] FROM {0} WHERE {0}.[" + EntityColumn.ObjectIdColumnName + "] = '{1}')", tableName, objectId);
      }

      /// <summary>
      /// Lists the regular columns as "[name], ", with a trailing separator that the callers keep
      /// or trim. System columns, EntityList and other unsupported relations are left out. A
      /// currency column adds two names, the amount then the definition, matching
      /// BuildColumnValueCsv. For example, Name plus currency Price gives "[Name], [Price],
      /// [&lt;definition column&gt;], ".
      /// </summary>
      private static string BuildColumnNameCsv(IEnumerable<EntityColumn> entityColumns)
      {
         var columnNameBuilder = new StringBuilder();
         foreach (var modifiedEntityColumn in entityColumns.Where(entityColumn => !entityColumn.IsSystem))
         {
            var columnName = modifiedEntityColumn.InternalColumnName;

            // Child to parent relationship not required for insert, as columns already exist. Child list relationship no longer supported.
            if (modifiedEntityColumn.DataType == ColumnDataType.Relation)
            {
               if (modifiedEntityColumn.RelationType == RelationType.Entity || modifiedEntityColumn.RelationType == RelationType.Enumeration || modifiedEntityColumn.RelationType == RelationType.DerivedChild)
               {
                  columnNameBuilder.AppendFormat("[{0}], ", columnName);
               }
            }
            else
            {
               columnNameBuilder.AppendFormat("[{0}], ", columnName);
               if (modifiedEntityColumn.DataType == ColumnDataType.Currency)
               {
                  columnNameBuilder.AppendFormat("[{0}], ", modifiedEntityColumn.CurrencyDefinitionColumnName);
               }
            }
         }

         return columnNameBuilder.ToString();
      }

      private static string BuildColumnNameCsvForPrimaryTable(string regularColumnNameCsv, EntityTable entityTable)
      {
         var columnNameCsvForPrimaryTable = new StringBuilder();
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.RegularTable, SystemColumnUsage.SystemColumn.Id, entityTable)) columnNameCsvForPrimaryTable.Append($"[{EntityColumn.IdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.RegularTable, SystemColumnUsage.SystemColumn.ParentId, entityTable)) columnNameCsvForPrimaryTable.Append($"[{entityTable.ParentIdName}], ");
         columnNameCsvForPrimaryTable.Append(regularColumnNameCsv);
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.RegularTable, SystemColumnUsage.SystemColumn.ObjectId, entityTable)) columnNameCsvForPrimaryTable.Append($"[{EntityColumn.ObjectIdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.RegularTable, SystemColumnUsage.SystemColumn.EventRegistrationId, entityTable)) columnNameCsvForPrimaryTable.Append($"[{EntityColumn.EventRegistrationIdColumnName}], ");
         // Removes the trailing ", " left by the last included item, or by an empty regular list.
         return columnNameCsvForPrimaryTable.ToString().TrimEnd(", ");
      }

      /// <summary>
      /// Same order as the INSERT column list, but using the OutputClause usage rules;
      /// GenerateOutputClause appends the operation, ObjectId and TimeStamp columns.
      /// </summary>
      private static string BuildColumnNameCsvForOutputClause(string regularColumnNameCsv, EntityTable entityTable)
      {
         var columnNameCsvForOutputClause = new StringBuilder();
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.OutputClause, SystemColumnUsage.SystemColumn.Id, entityTable)) columnNameCsvForOutputClause.Append($"[{EntityColumn.IdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.OutputClause, SystemColumnUsage.SystemColumn.ParentId, entityTable)) columnNameCsvForOutputClause.Append($"[{entityTable.ParentIdName}], ");
         columnNameCsvForOutputClause.Append(regularColumnNameCsv);
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.OutputClause, SystemColumnUsage.SystemColumn.ObjectId, entityTable)) columnNameCsvForOutputClause.Append($"[{EntityColumn.ObjectIdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.OutputClause, SystemColumnUsage.SystemColumn.EventRegistrationId, entityTable)) columnNameCsvForOutputClause.Append($"[{EntityColumn.EventRegistrationIdColumnName}], ");
         return columnNameCsvForOutputClause.ToString().TrimEnd(", ");
      }

      /// <summary>
      /// Same order using the HistoryTable usage rules, always ending with Version, Operation and
      /// TimeStamp, so no trim is needed.
      /// </summary>
      private static string BuildColumnNameCsvForHistoryTable(string regularColumnNameCsv, EntityTable entityTable)
      {
         var columnNameCsvForHistoryTable = new StringBuilder();
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.HistoryTable, SystemColumnUsage.SystemColumn.Id, entityTable)) columnNameCsvForHistoryTable.Append($"[{EntityColumn.IdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.HistoryTable, SystemColumnUsage.SystemColumn.ParentId, entityTable)) columnNameCsvForHistoryTable.Append($"[{entityTable.ParentIdName}], ");
         columnNameCsvForHistoryTable.Append(regularColumnNameCsv);
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.HistoryTable, SystemColumnUsage.SystemColumn.ObjectId, entityTable)) columnNameCsvForHistoryTable.Append($"[{EntityColumn.ObjectIdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.HistoryTable, SystemColumnUsage.SystemColumn.EventRegistrationId, entityTable)) columnNameCsvForHistoryTable.Append($"[{EntityColumn.EventRegistrationIdColumnName}], ");
         columnNameCsvForHistoryTable.Append($"[{EntityColumn.VersionColumnName}], [{EntityColumn.OperationColumnName}], [{EntityColumn.TimeStampColumnName}]");
         return columnNameCsvForHistoryTable.ToString();
      }

      /// <summary>
      /// Builds the SELECT list from the temp table that lines up with
      /// BuildColumnValueCsvForHistoryTable. The EventRegistrationId slot takes the variable
      /// instead of a column. Version is the highest existing history version for that Id plus 1,
      /// or 1 when there is none; for example, versions 1 and 2 give 3. A non-derived child matches
      /// history on its [&lt;parent name&gt;Id] temp column, and other tables match on [Id].
      /// </summary>
      private static string BuildColumnNameCsvForTempTable(string regularColumnNameCsv, EntityTable entityTable, string historyTableName, string tempTableName)
      {
         var columnNameCsvForTempTable = new StringBuilder();
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.TempTable, SystemColumnUsage.SystemColumn.Id, entityTable)) columnNameCsvForTempTable.Append($"[{EntityColumn.IdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.TempTable, SystemColumnUsage.SystemColumn.ParentId, entityTable)) columnNameCsvForTempTable.Append($"[{entityTable.ParentIdName}], ");
         columnNameCsvForTempTable.Append(regularColumnNameCsv);
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.TempTable, SystemColumnUsage.SystemColumn.ObjectId, entityTable)) columnNameCsvForTempTable.Append($"[{EntityColumn.ObjectIdColumnName}], ");
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.TempTable, SystemColumnUsage.SystemColumn.EventRegistrationId, entityTable)) columnNameCsvForTempTable.Append($"{ParameterPrefix}EventRegistrationId, ");
         var parentIdName = string.Empty;
         if (entityTable.IsChild && !entityTable.IsDerived) parentIdName = entityTable.ParentEntityTable.TableName.Name;
         columnNameCsvForTempTable.Append($"(SELECT CASE WHEN MAX({historyTableName}.[{EntityColumn.VersionColumnName}]) IS NULL THEN 1 ELSE MAX({historyTableName}.[{EntityColumn.VersionColumnName}]) + 1 END FROM {historyTableName} WHERE {historyTableName}.[{EntityColumn.IdColumnName}] = #{tempTableName}.[{parentIdName}Id]), [{EntityColumn.OperationColumnName}], [{EntityColumn.TimeStampColumnName}]");
         return columnNameCsvForTempTable.ToString();
      }

      private string BuildColumnValueCsv(EntityRow entityRow, EntityTable componentEntityTable, IEnumerable<EntityColumn> entityColumns, string entityIdVariableName, bool isInheritanceRoot, KeyedCollection<string, TableName> systemTableNames)
      {
         var columnValueBuilder = new StringBuilder();
         if (!isInheritanceRoot) columnValueBuilder.AppendFormat("{0}, ", entityIdVariableName);
         if (SystemColumnUsage.IsUsed(SystemColumnUsage.Context.RegularTable, SystemColumnUsage.SystemColumn.ParentId, componentEntityTable))
         {
            EntityRow parentModifiedRow;
            try
            {
               // The parent row added itself to this child's dependency list in
               // CreateRowDbDependencyTable. Single throws when no row, or more than one, matches
               // the component's parent table, and that error is rethrown below with the row's
               // identifiers.
               parentModifiedRow = _rowDbDependencyTable[entityRow.ClientId].Single(targetEntityRow => targetEntityRow.EntityTable.TableName.Equals(componentEntityTable.ParentEntityTable.TableName));
            }
            catch (InvalidOperationException ex)
            {
               throw new ApplicationException($"Parent Entity Row not found. Likely cause is an orphaned child.{Environment.NewLine}Child Name = {entityRow.EntityTable.TableName}{Environment.NewLine}Child Client ID = {entityRow.ClientId}{Environment.NewLine}Child Object ID = {entityRow.ObjectId}{Environment.NewLine}Parent Name = {entityRow.EntityTable.ParentEntityTable.TableName}{Environment.NewLine}", ex);
            }

            // The parent's Id is found by its ObjectId in the parent table's inheritance root,
            // using that root's IdName.
            columnValueBuilder.AppendFormat("{0}, ", BuildObjectIdToIdColumn(parentModifiedRow.EntityTable.InheritanceRootEntityTable.TableName.ToBracketedString(), parentModifiedRow.EntityTable.InheritanceRootEntityTable.IdName, parentModifiedRow.ObjectId));
         }

         // TimeStamp columns are left out of VALUES; the database sets them.
         foreach (var entityColumn in entityColumns.Where(entityColumn => entityColumn.ColumnName != EntityColumn.TimeStampColumnName))
         {
            switch (entityColumn.DataType)
            {
               case ColumnDataType.Currency:
                  var currencyValue = entityRow[entityColumn];
                  if (currencyValue == null)
                  {
                     throw new ApplicationException("EntityColumn of type Currency cannot be null.");
                  }

                  var currencyDefinitionTableName = systemTableNames[EntityTable.CurrencyDefinitionTableName];
                  var currency = (Currency) currencyValue;
                  // The invariant culture keeps a '.' as the decimal separator whatever the
                  // machine's locale; a null amount becomes the null expression. The amount comes
                  // before the definition Id, matching BuildColumnNameCsv.
                  var amountValue = currency.Amount == null ? DatabaseValue.NullExpression : Convert.ToString(currency.Amount, CultureInfo.InvariantCulture);
                  columnValueBuilder.AppendFormat("{0}, {1}, ", amountValue, BuildObjectIdToIdColumn(currencyDefinitionTableName.ToBracketedString(), IdentifierMapService.Current.GetObjectId(currency.DefinitionClientId)));
                  break;
               case ColumnDataType.Sequence:
                  // Uses the variable declared by GenerateDeclareSequenceVariableSql earlier in
                  // the same section.
                  columnValueBuilder.AppendFormat("{0}, ", BuildSequenceVariableName(componentEntityTable.TableName.ToString()));
                  break;
               case ColumnDataType.Relation:
                  switch (entityColumn.RelationType)
                  {
                     case RelationType.Entity:
                     case RelationType.Enumeration:
                     case RelationType.DerivedChild:
                        if (entityRow[entityColumn] == null)
                        {
                           columnValueBuilder.AppendFormat("{0}, ", DatabaseValue.NullExpression);
                        }
                        else
                        {
                           var objectId = (string) entityRow[entityColumn];
                           switch (entityColumn.RelationType)
                           {
                              case RelationType.Entity:
                              case RelationType.DerivedChild:
                                 var referencedEntityTable = entityRow.EntityTable.FindEntityTable(entityColumn.RelatedTableName);
                                 var inheritanceRootTableName = referencedEntityTable.InheritanceRootEntityTable == null ? entityColumn.RelatedTableName : referencedEntityTable.InheritanceRootEntityTable.TableName;
                                 // Entity and DerivedChild references resolve through the
                                 // referenced table's inheritance root, or the related table
                                 // itself when it has none.
                                 columnValueBuilder.AppendFormat("{0}, ", BuildObjectIdToIdColumn(inheritanceRootTableName.ToBracketedString(), IdentifierMapService.Current.GetObjectId(objectId)));
                                 break;
                              case RelationType.Enumeration:
                                 if (entityRow[entityColumn] == null)
                                 {
                                    columnValueBuilder.AppendFormat("{0}, ", DatabaseValue.NullExpression);
                                 }
                                 else
                                 {
                                    var enumerationObjectId = (string) entityRow[entityColumn];
                                    // Enumeration references resolve directly against the related
                                    // table, without an inheritance root lookup.
                                    columnValueBuilder.AppendFormat("{0}, ", BuildObjectIdToIdColumn(entityColumn.RelatedTableName.ToBracketedString(), IdentifierMapService.Current.GetObjectId(enumerationObjectId)));
                                 }

                                 break;
                           }
                        }

                        break;
                  }

                  break;
               default:
                  // A column literally named "EventRegistration" takes the current registration
                  // variable instead of the row's value.
                  if (entityColumn.ColumnName == "EventRegistration")
                  {
                     columnValueBuilder.AppendFormat("{0}EventRegistrationId, ", ParameterPrefix);
                  }
                  else if (entityRow[entityColumn] == null)
                  {
                     columnValueBuilder.AppendFormat("{0}, ", DatabaseValue.NullExpression);
                  }
                  else
                  {
                     columnValueBuilder.AppendFormat("{0}, ", AdornValue(DatabaseValue.ConvertColumnDataType(entityColumn.DataType), entityRow[entityColumn]));
                  }

                  break;
            }
         }

         if (isInheritanceRoot)
         {
            // Format arguments are swapped on purpose in the placeholders: {1} is the quoted
            // ObjectId and {0} is the parameter prefix, giving, for example, "'abc',
            // @EventRegistrationId".
            columnValueBuilder.AppendFormat("'{1}', {0}EventRegistrationId", ParameterPrefix, entityRow.ObjectId);
            return columnValueBuilder.ToString();
         }

         return columnValueBuilder.ToString().TrimEnd(", ");
      }

      /// <summary>
      /// The same table always gives the same name, so all statements for a table in one generation
      /// share one #temp table.
      /// </summary>
      private static string BuildTempTableName(TableName tableName)
      {
         return BuildTempTableName(tableName.Schema, tableName.Name);
      }

      /// <summary>
      /// For example, schema "dbo" and name "Order" give "dbo_Order"; callers add '#', which makes
      /// it a local temp table.
      /// </summary>
      private static string BuildTempTableName(string schemaName, string tableName)
      {
         return $"{schemaName}_{tableName}";
      }

      /// <summary>
      /// Sorts the EntityRows based on their Db dependencies.
      /// A row is placed after the rows it references through Currency, Enumeration, Entity, DerivedChild and EntityList columns,
      /// and after the parent row that refers to it through a Child or ChildList column.
      /// </summary>
      public IEnumerable<EntityRow> OrderModifiedEntityRows(EntityRowCollection modifiedEntityRows)
      {
         // Also replaces _rowDbDependencyTable, which BuildColumnValueCsv reads later, so this
         // must run before any insert is generated. Rows are ordered so each comes after the rows
         // in its dependency list, and a cycle is reported with the offending row's table,
         // ClientId and ObjectId.
         _rowDbDependencyTable = CreateRowDbDependencyTable(modifiedEntityRows);

         var result = modifiedEntityRows.ToList();
         try
         {
            result.TopologicalSort(entityRow => _rowDbDependencyTable[entityRow.ClientId], true);
         }
         catch (CyclicDependencyException cyclicException)
         {
            var offendingRow = (EntityRow) cyclicException.Item;
            throw new ApplicationException($"Circular dependency was found while sorting EntityRows (TableName = {offendingRow.EntityTable.TableName}, ClientId = {offendingRow.ClientId}, ObjectId = {offendingRow.ObjectId}).");
         }

         return result;
      }

      private static IDictionary<string, List<EntityRow>> CreateRowDbDependencyTable(EntityRowCollection modifiedEntityRows)
      {
         var rowDbDependencyTable = new ConcurrentDictionary<string, List<EntityRow>>();
         // Dependencies for all rows are gathered into a concurrent dictionary.
         foreach (var modifiedEntityRow in modifiedEntityRows) CreateRowDbDependencyTable(modifiedEntityRow, modifiedEntityRows, rowDbDependencyTable);
         // Every row's ClientId has an entry after the loop, so lookups by a row's ClientId in the
         // sort and in BuildColumnValueCsv always find a list.
         return rowDbDependencyTable;
      }

      /// <summary>
      /// Records which modified rows must come before this row. Only modified columns are
      /// considered, and only referenced rows that are themselves in the collection are added. For
      /// Child and ChildList the direction is reversed: the child's list receives this row. For
      /// example, an Order with ChildList [L1, L2] adds Order to the lists of L1 and L2.
      /// </summary>
      private static void CreateRowDbDependencyTable(EntityRow modifiedEntityRow, EntityRowCollection modifiedEntityRows, IDictionary<string, List<EntityRow>> rowDbDependencyTable)
      {
         // Creates this row's list even if it ends up empty, so every row has an entry.
         var rowDbDependencyListForModifiedEntityRow = GetRowDbDependencyList(rowDbDependencyTable, modifiedEntityRow.ClientId);

         // Add modifiedEntityRows dependent on the currency definition
         var modifiedCurrencyColumns = (from entityColumn in modifiedEntityRow.EntityTable.Columns where modifiedEntityRow.ModifiedColumnNames.Contains(entityColumn.ColumnName) && entityColumn.DataType == ColumnDataType.Currency select entityColumn).ToList();
         // The currency definition row, if it is being modified too, must be written first because
         // the amount's definition Id is looked up by its object id.
         foreach (var modifiedCurrencyColumn in modifiedCurrencyColumns)
         {
            var currencyValue = (Currency) modifiedEntityRow[modifiedCurrencyColumn];
            var dependentModifiedEntityRow = modifiedEntityRows.Find(currencyValue.DefinitionClientId);
            if (dependentModifiedEntityRow != null && !rowDbDependencyListForModifiedEntityRow.Contains(dependentModifiedEntityRow)) rowDbDependencyListForModifiedEntityRow.Add(dependentModifiedEntityRow);
         }

         // Add modifiedEntityRows dependent on the referenced entity rows
         var modifiedRelationColumns = (from entityColumn in modifiedEntityRow.EntityTable.Columns where modifiedEntityRow.ModifiedColumnNames.Contains(entityColumn.ColumnName) && entityColumn.DataType == ColumnDataType.Relation && modifiedEntityRow[entityColumn] != null select entityColumn).ToList();
         foreach (var modifiedEntityColumn in modifiedRelationColumns.Where(entityColumn => entityColumn.RelationType == RelationType.Enumeration || entityColumn.RelationType == RelationType.Entity || entityColumn.RelationType == RelationType.EntityList || entityColumn.RelationType == RelationType.DerivedChild))
         {
            switch (modifiedEntityColumn.RelationType)
            {
               case RelationType.Enumeration:
               case RelationType.DerivedChild:
               case RelationType.Entity:
                  var referencedModifiedEntityRow = modifiedEntityRows.Find((string) modifiedEntityRow[modifiedEntityColumn]);
                  if (referencedModifiedEntityRow != null && !rowDbDependencyListForModifiedEntityRow.Contains(referencedModifiedEntityRow)) rowDbDependencyListForModifiedEntityRow.Add(referencedModifiedEntityRow);
                  break;
               case RelationType.EntityList:
                  // Each listed row that is also being modified must be written before the
                  // junction rows that point at it.
                  foreach (var referencedClientId in (List<string>) modifiedEntityRow[modifiedEntityColumn])
                  {
                     var listedModifiedEntityRow = modifiedEntityRows.Find(referencedClientId);
                     if (listedModifiedEntityRow != null && !rowDbDependencyListForModifiedEntityRow.Contains(listedModifiedEntityRow)) rowDbDependencyListForModifiedEntityRow.Add(listedModifiedEntityRow);
                  }

                  break;
            }
         }

         // Add modifiedEntityRows dependent on the modifiedEntityRow because of a child or child list.
         foreach (var modifiedEntityColumn in modifiedRelationColumns.Where(entityColumn => entityColumn.RelationType == RelationType.Child || entityColumn.RelationType == RelationType.ChildList))
         {
            // An entry is created for each child client id even when that child is not in the
            // collection.
            List<string> dependentClientIds = null;

            switch (modifiedEntityColumn.RelationType)
            {
               case RelationType.Child:
                  dependentClientIds = new List<string> {(string) modifiedEntityRow[modifiedEntityColumn]};
                  break;
               case RelationType.ChildList:
                  dependentClientIds = (List<string>) modifiedEntityRow[modifiedEntityColumn];
                  break;
            }

            if (dependentClientIds == null) continue;
            foreach (var dependentClientId in dependentClientIds)
            {
               var rowDbDependencyDependentEntityRow = GetRowDbDependencyList(rowDbDependencyTable, dependentClientId);
               if (!rowDbDependencyDependentEntityRow.Contains(modifiedEntityRow)) rowDbDependencyDependentEntityRow.Add(modifiedEntityRow);
            }
         }
      }

      /// <summary>
      /// Returns the existing list for the key, or adds and returns a new empty one; callers always
      /// get a list they can add to.
      /// </summary>
      private static List<EntityRow> GetRowDbDependencyList(IDictionary<string, List<EntityRow>> rowDbDependencyTable, string key)
      {
         if (!rowDbDependencyTable.TryGetValue(key, out var rowDbDependencyList))
         {
            rowDbDependencyList = new List<EntityRow>();
            rowDbDependencyTable.Add(key, rowDbDependencyList);
         }

         return rowDbDependencyList;
      }

      /// <summary>
      /// Wraps a script section in TRY/CATCH. Scripts that are not initial are prefixed with the
      /// shared declarations and the lookup of the existing DMU registration; the initial script
      /// already contains its own. The CATCH block re-raises the original error's number, message,
      /// line and procedure with its severity and state. The declared-variable set is cleared
      /// afterwards, so the next call declares everything again.
      /// </summary>
      public string MakeExecutable(string script, bool isInitial)
      {
         using (var writer = new CodeWriter())
         {
            writer.WriteLine("BEGIN TRY");
            writer.BeginIndent();
            if (!isInitial)
            {
               WriteCommonInitialization(writer, false);
            }

            // Written as-is, without re-indenting; the caller's text keeps its own layout.
            writer.Write(script);
            writer.EndIndent();
            writer.WriteLine("END TRY");
            writer.WriteLine("BEGIN CATCH");
            writer.BeginIndent();
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("Severity"), "INT"));
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("State"), "INT"));
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("Number"), "INT"));
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("Message"), "NVARCHAR(4000)"));
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("Line"), "INT"));
            writer.WriteLine(GenerateDeclareVariable(BuildSqlVariableName("Procedure"), "NVARCHAR(128)"));
            // ERROR_SEVERITY() and the other ERROR_ functions are only valid inside a CATCH block,
            // which is why they are read here.
            writer.WriteLine($"SELECT {ParameterPrefix}Severity = ERROR_SEVERITY(), {ParameterPrefix}State = ERROR_STATE(), {ParameterPrefix}Number = ERROR_NUMBER(), {ParameterPrefix}Message = ERROR_MESSAGE(), {ParameterPrefix}Line = ERROR_LINE(), {ParameterPrefix}Procedure = ERROR_PROCEDURE()");
            writer.WriteLine($"RAISERROR (N'Seed Error: Error Number = %u, Error Message = %s, Line Number = %u, Procedure = %s', {ParameterPrefix}Severity, {ParameterPrefix}State, {ParameterPrefix}Number, {ParameterPrefix}Message, {ParameterPrefix}Line, {ParameterPrefix}Procedure)");
            writer.EndIndent();
            writer.WriteLine("END CATCH");
            // Clearing here means each executable script, which can run as its own batch, gets its
            // own DECLAREs.
            _createdEntityIdVariableNames.Clear();
            return writer.ToString();
         }
      }

      /// <summary>
      /// Creates the map table if it is missing and inserts one row per junction table. The INSERTs
      /// sit inside the IF block, so rows are added only when the table is created in this run. Key
      /// names have the Id column name suffix removed, so, for example, key "OrderId" is stored as
      /// "Order" when that suffix is "Id".
      /// </summary>
      private void GenerateJunctionTableMapTableSql(SectionedText script)
      {
         if (!_junctionTables.Any()) return;

         using (var writer = new CodeWriter())
         {
            BeginSection(writer);
            writer.WriteLine(BuildComment("Junction Table Map"));
            writer.WriteLine("IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[{0}].[{1}]')) BEGIN", DatabaseInfo.DefaultSchemaName, "__@JunctionTableMap");
            writer.BeginIndent();
            writer.WriteLine("CREATE TABLE [{0}].[{1}] (", DatabaseInfo.DefaultSchemaName, "__@JunctionTableMap");
            writer.BeginIndent();
            writer.WriteLine("[Id] [int] IDENTITY(1,1) NOT NULL,");
            writer.WriteLine("[PrimaryTableName] [nvarchar](max) NOT NULL,");
            writer.WriteLine("[SecondaryTableName] [nvarchar](max) NOT NULL,");
            writer.WriteLine("[JunctionTableName] [nvarchar](max) NOT NULL");
            writer.EndIndent();
            writer.BeginIndent(1);
            writer.WriteLine("CONSTRAINT [PK_{0}.{1}] PRIMARY KEY CLUSTERED", DatabaseInfo.DefaultSchemaName, "__@JunctionTableMap");
            writer.WriteLine("(");
            writer.BeginIndent();
            writer.WriteLine("[Id] ASC");
            writer.EndIndent();
            writer.WriteLine(")");
            writer.EndIndent();
            writer.WriteLine(") ON [PRIMARY]");
            writer.WriteLine();
            foreach (var junctionTable in _junctionTables)
            {
               writer.WriteLine("INSERT [{0}].[{1}]", DatabaseInfo.DefaultSchemaName, "__@JunctionTableMap");
               writer.BeginIndent();
               writer.WriteLine("([PrimaryTableName], [SecondaryTableName], [JunctionTableName])");
               writer.EndIndent();
               writer.WriteLine("VALUES('{0}', '{1}', '{2}')", junctionTable.PrimaryTableKeyName.RemoveLast(EntityColumn.IdColumnName), junctionTable.SecondaryTableKeyName.RemoveLast(EntityColumn.IdColumnName), junctionTable.TableName.ToString());
            }

            writer.EndIndent();
            writer.WriteLine("END");

            EndSection(writer);
            script.AddSection(writer.ToString());
         }
      }

      #region private classes

      private class PendingDeleteSqlStatement
      {
         public List<TableName> TableNames { get; private set; }

         /// <summary>
         /// Null when the row's root table is a child that is not derived; the caller then writes
         /// no assignment before that row's DELETEs.
         /// </summary>
         public string InitializeIdVariableSqlStatement { get; set; }

         public Stack<string> DeleteSqlStatements { get; private set; }

         public PendingDeleteSqlStatement()
         {
            TableNames = new List<TableName>();
            DeleteSqlStatements = new Stack<string>();
         }
      }

      /// <summary>
      /// A lookup table that decides, for each context, whether a system column appears in a
      /// generated list. The context is the regular INSERT, the OUTPUT clause, the history table or
      /// the temp table. The decision depends on whether the table is a plain entity, a child or a
      /// child list, and on whether it is not derived, derived or indirectly derived.
      /// </summary>
      private static class SystemColumnUsage
      {
         public enum Context
         {
            RegularTable,
            OutputClause,
            HistoryTable,
            TempTable
         }

         public enum SystemColumn
         {
            Id,
            ParentId,
            ObjectId,
            EventRegistrationId
         }

         private enum Relationship
         {
            Entity,
            Child,
            ChildList
         }

         private enum Inheritance
         {
            NotDerived,
            Derived,
            IndirectDerived
         }

         /// <summary>
         /// Indexed by the enum values cast to int, so every enum must keep its default numbering
         /// from 0. That gives 4 x 4 x 3 x 3 entries, and any entry no SetValue call sets stays
         /// false.
         /// </summary>
         private static readonly bool[,,,] _usageTable;

         static SystemColumnUsage()
         {
            _usageTable = new bool[Enum.GetValues(typeof (Context)).Length, Enum.GetValues(typeof (SystemColumn)).Length, Enum.GetValues(typeof (Relationship)).Length, Enum.GetValues(typeof (Inheritance)).Length];

            // Context, system column, relationship, inheritance, whether the column is used
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.Entity, Inheritance.NotDerived, false);
            // For example, a derived table's regular INSERT lists Id, because the value comes from
            // @InheritanceRootId rather than a new identity.
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.Child, Inheritance.NotDerived, false);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.ChildList, Inheritance.NotDerived, false);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.RegularTable, SystemColumn.Id, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.NotDerived, false);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.IndirectDerived, false);
            // A non-derived child's INSERT lists its ParentId column, filled from the parent row
            // lookup in BuildColumnValueCsv.
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.RegularTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.IndirectDerived, false);
            // Only non-derived tables carry ObjectId and EventRegistrationId in their own INSERT;
            // derived tables rely on the root row for them.
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.IndirectDerived, false);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.Derived, false);
            SetValue(Context.RegularTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.IndirectDerived, false);
            // OUTPUT lists Id for most tables. A non-derived child is the exception; its Id slot
            // is covered by ParentId, and GenerateOutputClause renames an [Id] entry to the
            // parent's key column.
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.Child, Inheritance.NotDerived, false);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.OutputClause, SystemColumn.Id, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.Entity, Inheritance.NotDerived, false);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.OutputClause, SystemColumn.ParentId, Relationship.ChildList, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.Derived, false);
            SetValue(Context.OutputClause, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.IndirectDerived, false);
            // History always records Id, ObjectId and EventRegistrationId; ParentId is kept only
            // for child-list tables.
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.Id, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.NotDerived, false);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.Child, Inheritance.NotDerived, false);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.HistoryTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.IndirectDerived, true);
            // The temp-table select list mirrors the history list for Id, ObjectId and
            // EventRegistrationId; the EventRegistrationId entry is the variable, not a column.
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.Child, Inheritance.NotDerived, false);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.Id, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.NotDerived, false);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.Derived, false);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.Entity, Inheritance.IndirectDerived, false);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.Child, Inheritance.Derived, false);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.Child, Inheritance.IndirectDerived, false);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.ParentId, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.ObjectId, Relationship.ChildList, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.Entity, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.Child, Inheritance.IndirectDerived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.NotDerived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.Derived, true);
            SetValue(Context.TempTable, SystemColumn.EventRegistrationId, Relationship.ChildList, Inheritance.IndirectDerived, true);
         }

         /// <summary>
         /// Writes one cell; the enum values cast to int select the indices.
         /// </summary>
         private static void SetValue(Context context, SystemColumn systemColumn, Relationship relationship, Inheritance inheritance, bool value)
         {
            _usageTable[(int) context, (int) systemColumn, (int) relationship, (int) inheritance] = value;
         }

         /// <summary>
         /// Classifies the table by relationship and inheritance, then reads the cell for the
         /// requested context and column.
         /// </summary>
         public static bool IsUsed(Context context, SystemColumn systemColumn, EntityTable entityTable)
         {
            return _usageTable[(int) context, (int) systemColumn, (int) GetRelationship(entityTable), (int) GetInheritance(entityTable)];
         }

         /// <summary>
         /// IsChild is tested first, so a table flagged as both child and child list counts as
         /// Child.
         /// </summary>
         private static Relationship GetRelationship(EntityTable entityTable)
         {
            Relationship relationship;
            if (entityTable.IsChild)
            {
               relationship = Relationship.Child;
            }
            else if (entityTable.IsChildList)
            {
               relationship = Relationship.ChildList;
            }
            else
            {
               relationship = Relationship.Entity;
            }

            return relationship;
         }

         /// <summary>
         /// IsIndirectDerived is tested first, so a table flagged as both counts as
         /// IndirectDerived.
         /// </summary>
         private static Inheritance GetInheritance(EntityTable entityTable)
         {
            Inheritance inheritance;
            if (entityTable.IsIndirectDerived)
            {
               inheritance = Inheritance.IndirectDerived;
            }
            else if (entityTable.IsDerived)
            {
               inheritance = Inheritance.Derived;
            }
            else
            {
               inheritance = Inheritance.NotDerived;
            }

            return inheritance;
         }
      }

      #endregion
   }
}
