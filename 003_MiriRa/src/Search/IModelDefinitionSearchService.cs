/*
 * Declares building an index from model definitions and a text search that returns a list of
 * identifiers.
 */
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.Common;

namespace MiriRa.Search
{
    public interface IModelDefinitionSearchService
    {
        void CreateIndex(IEnumerable<IModelDefinition> modelDefinitions);
        List<Identifier> Search(string searchText);
    }
}
