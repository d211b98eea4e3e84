/*
 * Keys columns by ColumnName, so they can be looked up by name, and adding a second column with
 * the same name throws.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System.Collections.ObjectModel;


  public class EntityColumnCollection : KeyedCollection<string, EntityColumn>
  {
    protected override string GetKeyForItem(EntityColumn item)
    {
      return item.ColumnName;
    }
  }
}
