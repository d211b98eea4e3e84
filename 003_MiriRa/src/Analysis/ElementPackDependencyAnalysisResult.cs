/*
 * Pairs a map from each element pack to the packs it depends on with a map from each view to the
 * packs it uses, and derives the reverse direction on demand: for every pack named in either map's
 * values, the views and packs that reference it. Both maps are set by the constructor, and the
 * reverse map is built on the first read of ViewElementPackUsages and cached from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriRa.View;

namespace MiriRa.Analysis
{
    public class ElementPackDependencyAnalysisResult
    {

        // Values: element containers which use the pack
        IDictionary<IViewElementPackDefinition, HashSet<IViewElementContainerDefinition>> _viewElementPackUsages;

        public IDictionary<IViewElementPackDefinition, HashSet<IViewElementPackDefinition>> ElementPackDependencyMap { get; private set; }
        public IDictionary<IViewDefinition, HashSet<IViewElementPackDefinition>> ViewDependencyMap { get; private set; }

        public IDictionary<IViewElementPackDefinition, HashSet<IViewElementContainerDefinition>> ViewElementPackUsages
        {
            get
            {
                // Built only on first read, so changes made afterwards to either dependency map's
                // contents do not show up in the cached result.
                if (_viewElementPackUsages == null)
                {
                    _viewElementPackUsages = DeriveViewElementPackUsages();
                }
                return _viewElementPackUsages;
            }
        }

        public ElementPackDependencyAnalysisResult(IDictionary<IViewElementPackDefinition, HashSet<IViewElementPackDefinition>> elementPackDependencyMap, IDictionary<IViewDefinition, HashSet<IViewElementPackDefinition>> viewDependencyMap)
        {
            ElementPackDependencyMap = elementPackDependencyMap;
            ViewDependencyMap = viewDependencyMap;
        }

        /// <summary>
        /// Collects every pack found in any value set, then for each one scans both maps for keys
        /// whose set contains it; e.g. view V -&gt; {A} and pack A -&gt; {B} give A -&gt; {V} and B
        /// -&gt; {A}. A pack that appears only as a key gets no entry.
        /// </summary>
        private IDictionary<IViewElementPackDefinition, HashSet<IViewElementContainerDefinition>> DeriveViewElementPackUsages()
        {
            var result = new Dictionary<IViewElementPackDefinition, HashSet<IViewElementContainerDefinition>>();
            // Create a Set of all View Element Packs mentioned
            var allViewElementPacks = new HashSet<IViewElementPackDefinition>();
            AddAllViewElementPacks(allViewElementPacks, ViewDependencyMap.Values);
            AddAllViewElementPacks(allViewElementPacks, ElementPackDependencyMap.Values);

            // Create an entry for each VEP in our hash table
            // Now go through both dependency maps and find all of the ViewElementContainers that reference the element pack
            foreach (IViewElementPackDefinition ep in allViewElementPacks)
            {
                var hashSet = new HashSet<IViewElementContainerDefinition>();
                hashSet.AddRange(ViewDependencyMap.Where(entry => entry.Value.Contains(ep)).Select(entry => entry.Key));
                hashSet.AddRange(ElementPackDependencyMap.Where(entry => entry.Value.Contains(ep)).Select(entry => entry.Key));
                result[ep] = hashSet;
            }
            return result;
        }

        /// <summary>
        /// Unions each value set into the accumulator, so a pack named under several keys is
        /// counted once.
        /// </summary>
        private void AddAllViewElementPacks(HashSet<IViewElementPackDefinition> setOfAllVEPs, ICollection<HashSet<IViewElementPackDefinition>> col2)
        {
            foreach (var set in col2)
            {
                setOfAllVEPs.UnionWith(set);
            }
        }
    }
}
