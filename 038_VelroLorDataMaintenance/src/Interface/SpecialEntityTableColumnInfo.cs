/*
 * Plain description of one column: name, data type and optionality.
 */
namespace VelroLor.DataMaintenance.Interface
{
  public class SpecialEntityTableColumnInfo
  {
    public string Name { get; set; }

    public ColumnDataType DataType { get; set; }

    public bool IsOptional { get; set; }
  }
}
