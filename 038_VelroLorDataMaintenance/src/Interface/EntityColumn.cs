/*
 * Describes one column of an entity table: its public and internal names, data type, nullability
 * and, for relations, the related table, relation kind and junction table. Static helpers supply
 * the fixed system column names and derive the currency definition column name.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System;
  using System.Linq;

  using VelroLor.DataMaintenance.Database;


  public class EntityColumn
  {
    private static readonly string[] _systemColumnNames = { "Id", "ObjectId", "EventRegistration", "TimeStamp" };

    internal EntityTable EntityTable { get; private set; }

    public string ColumnName { get; private set; }

    internal string InternalColumnName { get; set; }

    public ColumnDataType DataType { get; internal set; }

    public bool IsNullable { get; internal set; }

    public RelationType RelationType { get; internal set; }

    public TableName RelatedTableName { get; internal set; }

    internal EntityListJunctionTable JunctionTable { get; set; }

    internal TableName InheritedFromTableName { get; set; }

    public bool IsSystem { get; private set; }

    internal static string IdColumnName => "Id";

    internal static string ObjectIdColumnName => "ObjectId";

    internal static string OperationColumnName => "Operation";

    internal static string TimeStampColumnName => "TimeStamp";

    internal static string VersionColumnName => "Version";

    internal static string EventRegistrationIdColumnName => "EventRegistrationId";

    internal static string WrittenByEventRegistrationIdColumnName => "WrittenByEventRegistrationId";

    internal static string CurrencyDefinitionColumnNameRoot => "CurrencyDefinition";

    internal static string CurrencyDefinitionColumnNameSuffix => CurrencyDefinitionColumnNameRoot + "Id";

    /// <summary>
    /// Only currency columns have one: a column Price pairs with PriceCurrencyDefinitionId.
    /// </summary>
    internal string CurrencyDefinitionColumnName => DataType == ColumnDataType.Currency ? GetCurrencyDefinitionColumnName(ColumnName) : null;

    internal EntityColumn(string name, EntityTable entityTable) : this(name, null, entityTable)
    {
    }

    internal EntityColumn(string name, string internalName, EntityTable entityTable)
    {
      ColumnName = name;
      // Without an internal name the column maps to a database column of the same name.
      InternalColumnName = internalName ?? ColumnName;
      EntityTable = entityTable;
      // The table's id column counts as system under whatever name it has, e.g. CustomerId for a
      // child of Customer; other columns are system only when their public name is Id, ObjectId,
      // EventRegistration or TimeStamp. EntityTable must be set and have its IdName.
      IsSystem = _systemColumnNames.Contains(InternalColumnName == EntityTable.IdName ? "Id" : ColumnName);
    }

    internal static ColumnDataType ConvertSystemDataType(string systemDataType)
    {
      // Enum.TryParse is case-sensitive here and also accepts numeric strings; any other unmatched
      // name throws ArgumentException.
      if (Enum.TryParse(systemDataType, out ColumnDataType result))
      {
        return result;
      }

      throw new ArgumentException($"Unknown system data type '{systemDataType}'.");
    }

    internal static string GetCurrencyDefinitionColumnName(string currencyColumnName)
    {
      return currencyColumnName + CurrencyDefinitionColumnNameSuffix;
    }

    /// <summary>
    /// Exact, case-sensitive match: only Id and ObjectId are excluded.
    /// </summary>
    internal static bool IsModifiableColumn(string columnName)
    {
      return columnName != "Id" && columnName != "ObjectId";
    }
  }
}
