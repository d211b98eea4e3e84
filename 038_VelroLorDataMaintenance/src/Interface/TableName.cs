/*
 * Value type for a schema-qualified table name, with helpers that turn entity namespaces into
 * schema names and format names with or without brackets or a History suffix. Equality and hashing
 * use only Schema and Name, so Namespace, which only FromEntityName sets, does not affect
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VelroLor.Framework.Application;
using VelroLor.Framework.Text;

namespace VelroLor.DataMaintenance.Interface
{

  public struct TableName : IEquatable<TableName>
  {
    public static readonly TableName Empty;

    private static Regex _junctionTableNameRegex;

    public string Schema { get; private set; }

    public string Name { get; private set; }

    public string Namespace { get; private set; }

    /// <summary>
    /// True for Empty and any default TableName; a value with only one part set is not empty.
    /// </summary>
    public bool IsEmpty => Schema == null && Name == null;

    static TableName()
    {
      Empty = new TableName(null, null);
      _junctionTableNameRegex = null;
    }

    public TableName(string schema, string name) : this()
    {
      Schema = schema;
      Name = name;
    }

    public override string ToString()
    {
      return BuildTableName(Schema, Name, false);
    }

    public string ToBracketedString()
    {
      return BuildTableName(Schema, Name, true);
    }

    public string ToHistoryString()
    {
      return BuildTableName(Schema, Name, "History", true);
    }

    public static string BuildTableName(string schema, string name, bool bracketed = false)
    {
      return BuildTableName(schema, name, string.Empty, bracketed);
    }

    private static string BuildTableName(string schema, string name, string suffix, bool withBrackets)
    {
      // Returns null only when both parts are null, so Empty.ToString() is null.
      if (schema == null && name == null)
      {
        return null;
      }

      var beginningBracket = string.Empty;
      var endingBracket = string.Empty;

      if (withBrackets)
      {
        beginningBracket = "[";
        endingBracket = "]";
      }

      // Brackets wrap each part and the suffix goes inside the name, e.g. Acme and Order give
      // [Acme].[OrderHistory] for history; a missing part formats as empty, as in .Order.
      return String.Format("{0}{2}{1}.{0}{3}{4}{1}", beginningBracket, endingBracket, schema, name, suffix);
    }

    public static TableName FromEntityName(string namespaceName, string entityName, string localizationCountryCode = null)
    {
      return new TableName(BuildSchemaName(namespaceName, localizationCountryCode), entityName) { Namespace = namespaceName };
    }

    public static TableName FromQualifiedEntityName(string qualifiedEntityName)
    {
      // Brackets are stripped and the text after the last period is the entity name, e.g.
      // [Acme.Sales].[Order] gives namespace Acme.Sales and name Order; the input must contain a
      // period.
      var name = qualifiedEntityName.RemoveAll(new[] { "[", "]" });
      var lastPeriodIndex = name.LastIndexOf(".", StringComparison.InvariantCulture);

      return FromEntityName(name.Substring(0, lastPeriodIndex), name.Substring(lastPeriodIndex + 1));
    }

    public static string BuildSchemaName(string namespaceName)
    {
      return BuildSchemaName(namespaceName, null);
    }

    public static string BuildSchemaName(string namespaceName, string localizationCountryCode)
    {
      string schemaName;
      var namespaceParts = namespaceName.Split(new[] { '.' });

      // A second namespace part other than Model joins the first: Acme.Sales gives AcmeSales,
      // while Acme.Model and Acme give Acme; later parts are ignored.
      if ((namespaceParts.Length > 1) && (namespaceParts[1] != "Model"))
      {
        schemaName = $"{namespaceParts[0]}{namespaceParts[1]}";
      }
      else
      {
        schemaName = namespaceParts[0];
      }

      if (!string.IsNullOrEmpty(localizationCountryCode))
      {
        // A country code is appended after an underscore, e.g. AcmeSales_DE.
        schemaName = $"{schemaName}_{localizationCountryCode}";
      }

      return schemaName;
    }

    public bool IsJunctionTable()
    {
      return IsJunctionTable(Name);
    }

    public static bool IsJunctionTable(string tableName)
    {
      // The regex is built on first use and then shared; it matches 22 hex characters anywhere in
      // the name, in either case.
      if (_junctionTableNameRegex == null)
      {
        _junctionTableNameRegex = new Regex("[a-f0-9]{22}", RegexOptions.IgnoreCase);
      }

      return _junctionTableNameRegex.IsMatch(tableName);
    }

    public static bool TableNameEndsWith(string tableName, string value, IEnumerable<string> tableNames)
    {
      if (!tableName.EndsWith(value))
      {
        return false;
      }

      var doubleValue = value + value;

      if (tableName.EndsWith(doubleValue))
      {
        return true;
      }

      // Example with value Item: a name ending in ItemItem is accepted; a name ending in a single
      // Item is accepted only when no name in tableNames ends in ItemItem.
      return !tableNames.Any(name => name.EndsWith(doubleValue));
    }

    public override int GetHashCode()
    {
      return HashCodeHelper.GetHashCode(Schema, Name);
    }

    public override bool Equals(object obj)
    {
      return obj is TableName && Equals((TableName)obj);
    }

    public bool Equals(TableName other)
    {
      return string.Equals(Schema, other.Schema) && string.Equals(Name, other.Name);
    }

    public static bool operator ==(TableName left, TableName right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(TableName left, TableName right)
    {
      return !left.Equals(right);
    }
  }
}
