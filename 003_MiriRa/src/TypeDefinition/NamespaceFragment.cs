/*
 * Models one dot-separated segment of a namespace as a tree node: each fragment keeps its parent
 * and adds itself to that parent's child set when built, so the full name is rebuilt by walking up
 * the parents. Equality and hashing follow the same chain, so separately built fragments with
 * equal paths collapse in hash-based collections.
 */
namespace MiriRa.TypeDefinition {
    using System.Collections.Generic;

    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Project;

    public class NamespaceFragment {
        private readonly HashSet<NamespaceFragment> children;

        private readonly string fragment;

        private readonly ILibraryDefinition libraryDefinition;

        private readonly NamespaceFragment parent;

        private NamespaceInfo namespaceInfo;

        public string Fragment {
            get {
                return this.fragment;
            }
        }

        public IEnumerable<NamespaceFragment> Children {
            get {
                return this.children;
            }
        }

        public NamespaceInfo Namespace {
            get {
                // Created on first read from the full dotted path and then kept; this stays valid
                // because the fragment and parent fields are readonly.
                return this.namespaceInfo ?? (this.namespaceInfo = new NamespaceInfo(this.ToString(), this.libraryDefinition));
            }
        }

        public NamespaceFragment(
            NamespaceFragment parent,
            string fragment,
            [NotNull] ILibraryDefinition libraryDefinition) {
            Guard.NullArgument(libraryDefinition, "libraryDefinition");

            this.parent = parent;
            this.children = new HashSet<NamespaceFragment>();
            this.fragment = fragment;

            this.libraryDefinition = libraryDefinition;

            if (this.parent != null)
            {
              // The child set uses this class's equality, so if the parent already holds an equal
              // fragment, this new instance is not added.
              parent.children.Add(this);
            }
        }

        public override string ToString() {
            if (this.parent != null) {
                // The recursion yields "A.B.C" for C under B under A, while a root returns just
                // its own segment.
                return this.parent?.ToString() + "." + this.fragment;
            }
            return this.fragment;
        }

        public override bool Equals(object other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            if (other.GetType() != this.GetType()) {
                return false;
            }
            return this.Equals((NamespaceFragment)other);
        }

        public override int GetHashCode() {
            return (this.fragment != null ? this.fragment.GetHashCode() : 0) * 397 ^ (this.parent != null ? this.parent.GetHashCode() : 0);
        }

        protected bool Equals(NamespaceFragment other) {
            // The library definition plays no part in equality, so equal paths from different
            // libraries compare equal.
            return string.Equals(this.fragment, other.fragment) && Equals(this.parent, other.parent);
        }
    }
}
