/*
 * Entity definition that exposes an enumeration property, clears enumeration entries and builds an
 * entry collection for a given key.
 */
#region

using MiriRa.Entity;

#endregion

namespace MiriRa.Enumeration
{
    public interface IEnumerationEntityDefinition : IEntityDefinition
    {
        SimpleEntityDefinitionProperty EnumerationProperty { get; }
 
        void ClearEnumerationEntries();

        EnumerationEntryCollection CreateEnumerationEntryCollection(string key);
    }
}
