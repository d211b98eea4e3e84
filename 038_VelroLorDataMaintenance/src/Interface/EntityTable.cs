/*
 * Builds the column layout of one entity table from its EntityInfo when constructed. It answers
 * questions about its parent, ancestors and inheritance root by asking the owning Migration for
 * those tables. Columns come from the ancestor variable map first, then from entity lists found by
 * walking the IlEntityInfo ancestor chain. NewRow makes rows tied to this table.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using VelroLor.DataMaintenance.Database;
  using VelroLor.DataMaintenance.EntityMetadata;
  using VelroLor.Framework.Application;


  [DebuggerDisplay("Name = {DebuggerDisplay,nq}")]
  public class EntityTable
  {
    private readonly TableName _tableName;
    private readonly EntityInfo _entityInfo;

    public static string CurrencyDefinitionTableName => "CurrencyDefinition";

    public TableName TableName => _tableName;

    internal string IdName { get; private set; }

    public EntityColumnCollection Columns { get; private set; }

    public List<EntityRow> Rows { get; private set; }

    public bool IsChild => _entityInfo.IsChild;

    public bool IsDerived => _entityInfo.IsDerived;

    public bool IsIndirectDerived => _entityInfo.IsIndirectDerived;

    public bool IsChildList => _entityInfo.IsChildList;

    /// <summary>
    /// Resolves the parent through the migration by its qualified name, so it relies on the entity
    /// having a parent namespace and name.
    /// </summary>
    public EntityTable ParentEntityTable => FindEntityTable(TableName.FromQualifiedEntityName(_entityInfo.ParentEntityQualifiedName));

    public string ParentIdName => _entityInfo.ParentIdName;

    /// <summary>
    /// Evaluated lazily: each enumeration asks the migration again for one table per ancestor info.
    /// </summary>
    public IEnumerable<EntityTable> AncestorTables => _entityInfo.GetAncestorEntityInfos().Select((ancestorEntityInfo) => Migration.CreateEntityTable(ancestorEntityInfo.SchemaName, ancestorEntityInfo.EntityName));

    /// <summary>
    /// Without an inheritance root name the table is its own root.
    /// </summary>
    public EntityTable InheritanceRootEntityTable => _entityInfo.InheritanceRootQualifiedEntityName != null ? FindEntityTable(TableName.FromQualifiedEntityName(_entityInfo.InheritanceRootQualifiedEntityName)) : this;

    internal Migration Migration { get; private set; }

    private string DebuggerDisplay => TableName.ToString();

    internal EntityTable(string schemaName, string tableName, EntityInfo entityInfo, Migration migration) : this (new TableName(schemaName, tableName), entityInfo, migration)
    {
    }

    internal EntityTable(TableName tableName, EntityInfo entityInfo, Migration migration)
    {
      Migration = migration;
      _tableName = tableName;
      _entityInfo = entityInfo;
      // Rows is left null here, and NewRow does not add to it.
      Columns = null;
      Rows = null;
      // IdName must be set before the columns are built, since each EntityColumn constructor
      // compares its internal name with it to decide IsSystem.
      IdName = GetKeyName(entityInfo);

      InitializeEntityColumns();
    }

    public EntityRow NewRow(string clientId)
    {
      // The returned row has a null entry for every column and no id yet.
      Guard.Null(clientId, nameof(clientId));

      return new EntityRow(clientId, this);
    }

    private void InitializeEntityColumns()
    {
      Columns = new EntityColumnCollection();

      // Each key is a qualified entity name, recorded on the column as InheritedFromTableName;
      // variables that point back to the parent entity get no column.
      foreach (var ancestorIlVariableInfo in _entityInfo.GetAncestorVariableInfoCollection())
      {
        foreach (var variableInfo in ancestorIlVariableInfo.Value.Where((variableInfo) => !variableInfo.IsReferenceToParentEntity))
        {
          EntityColumn entityColumn;

          if (variableInfo.IsEntityReference)
          {
            var variableTableName = GetVariableTableName(_entityInfo, variableInfo);

            // An entity reference named Customer reads from internal column CustomerId; it counts
            // as an enumeration when the entity graph lists the target as one, otherwise as an
            // entity.
            entityColumn =
              new EntityColumn(variableInfo.VariableName, variableInfo.VariableName + "Id", this)
              {
                DataType = ColumnDataType.Relation,
                InheritedFromTableName = TableName.FromQualifiedEntityName(ancestorIlVariableInfo.Key),
                IsNullable = variableInfo.IsOptional,
                RelatedTableName = variableTableName,
                RelationType = _entityInfo.EntityGraphInfo.IsEnumeration(variableTableName.ToString()) ? RelationType.Enumeration : RelationType.Entity
              };
          }
          else if (variableInfo.IsChildEntityReference)
          {
            // Child references keep their own name as internal name, unlike entity and derived
            // child references, which add the Id suffix.
            entityColumn =
              new EntityColumn(variableInfo.VariableName, this)
              {
                DataType = ColumnDataType.Relation,
                RelationType = RelationType.Child,
                RelatedTableName = GetVariableTableName(_entityInfo, variableInfo),
                IsNullable = variableInfo.IsOptional,
                InheritedFromTableName = TableName.FromQualifiedEntityName(ancestorIlVariableInfo.Key)
              };
          }
          else if (variableInfo.IsDerivedChildEntityReference)
          {
            entityColumn =
              new EntityColumn(variableInfo.VariableName, variableInfo.VariableName + "Id", this)
              {
                DataType = ColumnDataType.Relation,
                RelationType = RelationType.DerivedChild,
                RelatedTableName = GetVariableTableName(_entityInfo, variableInfo),
                IsNullable = variableInfo.IsOptional,
                InheritedFromTableName = TableName.FromQualifiedEntityName(ancestorIlVariableInfo.Key)
              };
          }
          else if (variableInfo.IsChildListReference)
          {
            entityColumn =
              new EntityColumn(variableInfo.VariableName, this)
              {
                DataType = ColumnDataType.Relation,
                RelationType = RelationType.ChildList,
                RelatedTableName = GetVariableTableName(_entityInfo, variableInfo),
                IsNullable = variableInfo.IsOptional,
                InheritedFromTableName = TableName.FromQualifiedEntityName(ancestorIlVariableInfo.Key)
              };
          }
          else
          {
            // Scalar types are parsed by enum name, so an unknown type name throws
            // ArgumentException from ConvertSystemDataType.
            entityColumn =
              new EntityColumn(variableInfo.VariableName, this)
              {
                InheritedFromTableName = TableName.FromQualifiedEntityName(ancestorIlVariableInfo.Key),
                IsNullable = variableInfo.IsOptional,
                DataType = variableInfo.VariableDataType == "Currency" ? ColumnDataType.Currency : EntityColumn.ConvertSystemDataType(variableInfo.VariableDataType)
              };
          }                      

          // A column name already added makes Columns.Add throw.
          Columns.Add(entityColumn);
        }
      }

      // Walks the IlEntityInfo chain up to the last ancestor, adding one EntityList column per
      // entity list at each level; for any other EntityInfo type the loop does not run.
      for (var ilEntityInfo = _entityInfo as IlEntityInfo; ilEntityInfo != null; ilEntityInfo = ilEntityInfo.GetAncestorEntityInfo())
      {
        foreach (var entityListInfo in ilEntityInfo.GetEntityListEntityInfos())
        {
          var entityListColumn =
            new EntityColumn(entityListInfo.VariableName, this)
            {
              DataType = ColumnDataType.Relation,
              RelationType = RelationType.EntityList,
              RelatedTableName = GetVariableTableName(entityListInfo),
              JunctionTable = entityListInfo.JunctionTable,
              InheritedFromTableName = new TableName(ilEntityInfo.SchemaName, ilEntityInfo.EntityName)
            };

          Columns.Add(entityListColumn);
        }
      }
    }

    internal static string GetKeyName(EntityInfo entityInfo)
    {
      // Non-child tables use Id; a child of Order uses OrderId.
      return !entityInfo.IsChild ? "Id" : entityInfo.ParentEntityName + "Id";
    }

    private static TableName GetVariableTableName(EntityInfo entityInfo, VariableInfo variableInfo)
    {
      // A qualified type name is split into schema and name; otherwise the type name is taken in
      // the entity's own schema, e.g. schema Acme and type Customer give Acme.Customer.
      return !string.IsNullOrEmpty(variableInfo.VariableDataTypeQualifiedName) ? TableName.FromQualifiedEntityName(variableInfo.VariableDataTypeQualifiedName) : new TableName(entityInfo.SchemaName, variableInfo.VariableDataType);
    }

    private static TableName GetVariableTableName(EntityListInfo entityListInfo)
    {
      return TableName.FromQualifiedEntityName(entityListInfo.VariableDataTypeQualifiedName);
    }

    public EntityTable FindEntityTable(TableName tableName)
    {
      // Delegates to the migration; this is how parent, root and related tables are reached.
      return Migration.CreateEntityTable(tableName);
    }

    internal IEnumerable<EntityListJunctionTable> GetReferencingJunctionTables(string joinTableName)
    {
      return _entityInfo.GetReferencingJunctionTables(joinTableName);
    }
  }
}
