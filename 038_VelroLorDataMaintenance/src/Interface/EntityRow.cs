/*
 * One row of an EntityTable, held as a dictionary from column name to value. It is created either
 * empty for a new client id or filled from a loaded DataRow. Writes through the indexers record
 * which columns were changed, and ObjectId and ClientId are tied together through
 * IdentifierMapService.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System.Collections.Generic;
  using System.Data;

  using VelroLor.DataMaintenance.Database;


  public class EntityRow
  {
    private readonly Dictionary<string, object> _data;
    private readonly HashSet<string> _modifiedColumnNames;

    internal EntityTable EntityTable { get; private set; }

    /// <summary>
    /// Unboxes the id entry, so it must hold an int; a row from NewRow holds null here until the id
    /// is set.
    /// </summary>
    internal int Id => (int)_data[EntityTable.IdName];

    internal string ObjectId
    {
      // A missing or null ObjectId is acquired from the map on first read, when the row has a client
      // id, and cached in the row.
      get
      {
        if ((!_data.TryGetValue("ObjectId", out object value) || value == null) && ClientId != null)
        {
          value = IdentifierMapService.Current.AcquireObjectId(ClientId);
          _data["ObjectId"] = value;
        }

        return (string)value;
      }

      set
      {
        _data["ObjectId"] = value;
      }
    }

    public string ClientId { get; private set; }

    public RowOperation Operation { get; set; }

    /// <summary>
    /// Each column assigned through an indexer appears once, even if it was set several times or to
    /// an unchanged value.
    /// </summary>
    internal IEnumerable<string> ModifiedColumnNames => _modifiedColumnNames;

    private string DebuggerDisplay => EntityTable.ToString();

    private EntityRow(EntityTable entityTable)
    {
      _modifiedColumnNames = new HashSet<string>();

      EntityTable = entityTable;
      // Every column starts with a null entry, so reading any known column works before it is set.
      _data = new Dictionary<string, object>(entityTable.Columns.Count);

      foreach (var entityColumn in entityTable.Columns)
      {
        _data.Add(entityColumn.ColumnName, null);
      }
    }

    internal EntityRow(string clientId, EntityTable entityTable) : this(entityTable)
    {
      ClientId = clientId;
    }

    internal EntityRow(DataRow dataRow, EntityTable entityTable) : this(entityTable)
    {
      foreach (var entityColumn in entityTable.Columns)
      {
        var data = dataRow[entityColumn.InternalColumnName];
        object value = null;

        // A database null stays null, except for the id column, which becomes 0 so the Id property
        // can still unbox it.
        if (data == System.DBNull.Value)
        {
          if (entityColumn.InternalColumnName == entityTable.IdName)
          {
            value = 0;
          }
        }
        else
        {
          switch (entityColumn.DataType)
          {
            case ColumnDataType.Currency:
              // Only the amount is loaded; DefinitionClientId stays null.
              value = new Currency() { Amount = (decimal)data };
              break;

            case ColumnDataType.Relation:
              // Entity relations become stub rows of the related table holding only the id;
              // enumeration and other relations keep the raw value.
              value = entityColumn.RelationType == RelationType.Entity ? new EntityRow((int)data, entityTable.FindEntityTable(entityColumn.RelatedTableName)) : data;
              break;

            default:
              value = data;
              break;
          }
        }

        _data[entityColumn.ColumnName] = value;
      }

      // ClientId is still null at this point, so reading ObjectId returns the loaded value without
      // acquiring a new one; the client id is then looked up from it.
      ClientId = ObjectId == null ? null : IdentifierMapService.Current.GetClientId(ObjectId);
    }

    /// <summary>
    /// Stub row for a referenced entity, holding only its id under the referenced table's key name.
    /// </summary>
    private EntityRow(int id, EntityTable entityTable) 
    {
      EntityTable = entityTable;
      _data = new Dictionary<string, object>(1)
      {
        { EntityTable.IdName, id }
      };
    }

    public object this[string columnName]
    {
      get
      {
        return _data[columnName];
      }

      set
      {
        // Unknown column names are added to the row rather than rejected, and are recorded as
        // modified.
        _data[columnName] = value;

        if (!_modifiedColumnNames.Contains(columnName))
        {
          _modifiedColumnNames.Add(columnName);
        }
      }
    }

    public object this[EntityColumn column]
    {
      get
      {
        return this[column.ColumnName];
      }

      set
      {
        this[column.ColumnName] = value;
      }
    }
  }
}
