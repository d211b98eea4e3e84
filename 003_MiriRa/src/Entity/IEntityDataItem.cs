namespace MiriRa.Entity
{
    /// <summary>
    /// An item shown in an entity editor's lists: a property, an enumeration entry, a tag, a data entry.
    /// </summary>
    public interface IEntityDataItem
    {
    }
}
