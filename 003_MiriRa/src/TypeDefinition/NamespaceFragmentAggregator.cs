/*
 * Merges namespaces into one shared fragment tree. For each component a candidate fragment is
 * built on the cached parent, and the cache, keyed by fragment equality, hands back the first
 * instance seen, so later adds reuse existing nodes. The first component's node of each added
 * namespace is recorded as a root.
 */
namespace MiriRa.TypeDefinition {
    using System;
    using System.Collections.Generic;

    using Renravel.Common;

    public class NamespaceFragmentAggregator
    {
        private readonly Dictionary<NamespaceFragment, NamespaceFragment> fragmentCache;

        private readonly HashSet<NamespaceFragment> rootFragments;

        public IEnumerable<NamespaceFragment> RootFragments {
            get {
                return this.rootFragments;
            }
        }

        /// <summary>
        /// For example, adding A.B and then A.C: the second A equals the cached one and is
        /// discarded, C is built on the cached A and joins its children, and C is returned. An
        /// empty component array returns null and adds no root.
        /// </summary>
        public NamespaceFragment Add(NamespaceInfo namespaceInfo) {
            try {
                string[] components = namespaceInfo.Components;
                NamespaceFragment parent = null;
                NamespaceFragment root = null;
                foreach (string s in components) {
                    if (parent != null && this.fragmentCache.ContainsKey(parent)) {
                        parent = this.fragmentCache[parent];
                    }
                    NamespaceFragment fragment = new NamespaceFragment(parent, s, namespaceInfo.LibraryDefinition);
                    if (!this.fragmentCache.ContainsKey(fragment)) {
                        this.fragmentCache.Add(fragment, fragment);
                    }
                    if (root == null) {
                        root = this.fragmentCache[fragment];
                        this.rootFragments.Add(root);
                    }
                    // The parent becomes the canonical cached instance, so the returned fragment
                    // is the shared node in the tree.
                    parent = this.fragmentCache[fragment];
                }

                return parent;
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "adding namespace [{0}]", namespaceInfo);
                throw;
            }
        }

        public void Clear() {
            try {
                // Only the aggregator's own sets are emptied; fragments already returned keep
                // their parent links and child sets.
                this.rootFragments.Clear();
                this.fragmentCache.Clear();
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "clearing namespace fragment caches");
                throw;
            }
        }

        public NamespaceFragmentAggregator() {
            this.fragmentCache = new Dictionary<NamespaceFragment, NamespaceFragment>();
            this.rootFragments = new HashSet<NamespaceFragment>();
        }
    }
}
