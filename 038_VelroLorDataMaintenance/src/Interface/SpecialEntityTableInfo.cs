/*
 * Describes a table by namespace, entity name and optional localization country code.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System.Collections.Generic;

  using VelroLor.DataMaintenance.Database;


  public class SpecialEntityTableInfo
  {
    public string NamespaceName { get; set; }

    public string LocalizationCountryCode { get; set; }

    public string EntityName { get; set; }

    public List<SpecialEntityTableColumnInfo> Properties { get; set; }

    /// <summary>
    /// Without a namespace the default schema is used; namespace Acme.Sales with code DE gives
    /// schema AcmeSales_DE.
    /// </summary>
    public TableName TableName => TableName.FromEntityName(string.IsNullOrEmpty(NamespaceName) ? DatabaseInfo.DefaultSchemaName: NamespaceName, EntityName, LocalizationCountryCode);
  }
}
