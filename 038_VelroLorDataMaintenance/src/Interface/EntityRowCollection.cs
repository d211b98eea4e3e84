/*
 * Keys rows by ClientId; Find returns null for an absent key instead of throwing as the indexer
 * does.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System.Collections.ObjectModel;

  public class EntityRowCollection : KeyedCollection<string, EntityRow>
  {
    protected override string GetKeyForItem(EntityRow item)
    {
      return item.ClientId;
    }

    public EntityRow Find(string key)
    {
      if (!Contains(key))
      {
        return null;
      }

      return this[key];
    }
  }
}
