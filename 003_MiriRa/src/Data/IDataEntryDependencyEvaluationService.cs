/*
 * GetDataEntryDependencies returns void and takes two lists from the caller to collect into;
 * RetrieveDataEntriesInInheritanceOrder orders entries by inheritance.
 */
#region

using System.Collections.Generic;
using MiriRa.Entity;

#endregion

namespace MiriRa.Data
{
    public interface IDataEntryDependencyEvaluationService
    {
        void GetDataEntryDependencies(DataValue currentDataValue, EntityDefinitionProperty currentProperty,
            List<DataEntry> dataEntryDependencies, List<IEntityDefinition> ownerEntities);

        IList<DataEntry> RetrieveDataEntriesInInheritanceOrder(IEnumerable<DataEntry> dataEntries);
    }
}
