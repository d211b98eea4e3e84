/*
 * Collects modified entity rows in one process-wide, in-memory collection that holds one row per
 * ClientId. Later steps use it to ask whether changes are pending, to fetch the rows all at once
 * or by table, and to clear them. The single instance is reached through Current and is created on
 * first read. GetTableNamesWithPendingChange walks each modified row and recursively follows the
 * first row of each non-system child or child-list column, gathering the distinct table names it
 * meets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelroLor.DataMaintenance.Interface;
using VelroLor.Framework.Application;
using VelroLor.Framework.DataStructures;

namespace VelroLor.DataMaintenance
{
    internal class DataChangeService
    {
        #region Fields
        private static DataChangeService _dataChangeService;
        private readonly EntityRowCollection _modifiedEntityRows;
        #endregion

        #region Constructos
        private DataChangeService()
        {
            _modifiedEntityRows = new EntityRowCollection();
        }
        #endregion

        #region Properties
        public static DataChangeService Current => _dataChangeService ?? (_dataChangeService = new DataChangeService());

        public bool HasPendingChanges => _modifiedEntityRows.Any();
        #endregion

        #region Methods
        public void AddEntityRowChange(EntityRow entityRow)
        {
            // Null rows are rejected before the ClientId is read.
            Guard.Null(entityRow, nameof(entityRow));

            // A second change to the same ClientId replaces the stored row instead of adding a
            // duplicate, so only the latest row object for that ClientId is kept.
            if (_modifiedEntityRows.Contains(entityRow.ClientId))
            {
                _modifiedEntityRows.Remove(entityRow.ClientId);
            }

            _modifiedEntityRows.Add(entityRow);
        }

        public EntityRowCollection GetModifiedEntityRows()
        {
            // Returns the field itself, so callers see later additions, and ClearPendingChanges
            // empties what they hold.
            return _modifiedEntityRows;
        }

        public DynamicKeyedCollection<int, EntityRow> GetModifiedEntityRowsByTableName(TableName tableName)
        {
            return _modifiedEntityRows.Where(entityRow => entityRow.EntityTable.TableName.Equals(tableName)).ToDynamicKeyedCollection(entityRow => entityRow.Id);
        }

        public IEnumerable<TableName> GetTableNamesWithPendingChange()
        {
            var tableNamesWithPendingChange = new HashSet<TableName>();
            foreach (var modifiedEntityRow in _modifiedEntityRows)
            {
                // The Contains filter skips names that are already gathered, so each table name is
                // added once.
                foreach (var node in GetTableNamesWithPendingChange(modifiedEntityRow).Where(tableName => !tableNamesWithPendingChange.Contains(tableName)))
                {
                    tableNamesWithPendingChange.Add(node);
                }
            }

            return tableNamesWithPendingChange;
        }

        private static IEnumerable<TableName> GetTableNamesWithPendingChange(EntityRow modifiedEntityRow)
        {
            // The row's own table always comes first, followed by the tables found below its child
            // columns.
            var tableNamesWithPendingChange = new List<TableName> { modifiedEntityRow.EntityTable.TableName };
            foreach (var column in modifiedEntityRow.EntityTable.Columns.Where(entityColumn => !entityColumn.IsSystem && (entityColumn.RelationType == RelationType.Child || entityColumn.RelationType == RelationType.ChildList)))
            {
                // Child and child-list values are cast to List<EntityRow>. Only the first child
                // row is followed, so its table stands for the whole list.
                var childEntityRow = (List<EntityRow>)modifiedEntityRow[column];
                // Null or empty child lists add no table names and end the recursion on that
                // branch.
                if (!childEntityRow.IsNullOrEmpty())
                {
                    tableNamesWithPendingChange.AddRange(GetTableNamesWithPendingChange(childEntityRow.First()));
                }
            }

            return tableNamesWithPendingChange;
        }

        public void ClearPendingChanges()
        {
            _modifiedEntityRows.Clear();
        }
        #endregion
    }
}
