/*
 * Holds the outcome of an entity dependency analysis: a map from each entity to the entities it
 * depends on, plus a reverse usage map that is derived from it the first time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.Entity;

namespace MiriRa.Analysis
{
    public class EntityDependencyAnalysisResult
    {
        private IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> mUsageMap;

        public IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> DependencyMap { get; private set; }

        public IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> UsageMap
        {
            get
            {
                // The inverted map is built once and cached, so later changes to DependencyMap are
                // not reflected. Only keys of DependencyMap get an entry. For example, with A→{B}
                // and B→{}, the usage map is A→{} and B→{A}, because only A's set contains B.
                if (mUsageMap == null)
                {
                    mUsageMap = new Dictionary<IEntityDefinition, HashSet<IEntityDefinition>>();
                    foreach (var key in DependencyMap.Keys)
                    {
                        mUsageMap[key] = new HashSet<IEntityDefinition>(DependencyMap
                            .Where(entry => entry.Value.Contains(key))
                            .Select(entry => entry.Key));
                    }
                }

                return mUsageMap;
            }
        }

        public EntityDependencyAnalysisResult(IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> dependencyMap)
        {
            DependencyMap = dependencyMap;
        }
    }
}
