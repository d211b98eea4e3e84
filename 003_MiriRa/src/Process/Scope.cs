/*
 * One level in a chain of nested scopes built while walking a path. The public constructor makes a
 * root scope with a fresh PathSection and no outer scope. CreateInnerScope makes a child that
 * shares the same path collection, holds a section nested in this one and links back here. Leaving
 * a scope is then just a matter of following OuterScope.
 */
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public class Scope
    {
        public Scope(ProcessNodePathCollection pathCollection)
        {
            this.PathCollection = pathCollection;
            this.PathSection = new PathSection();
        }

        private Scope(ProcessNodePathCollection pathCollection, PathSection pathSection, Scope outerScope)
        {
            this.PathCollection = pathCollection;
            this.PathSection = pathSection;
            this.OuterScope = outerScope;
        }

        public ProcessNodePathCollection PathCollection { get; private set; }
        public PathSection PathSection { get; private set; }
        public Scope OuterScope { get; private set; }
        
        public Scope CreateInnerScope(IProcessNode divergingNode, ProcessNodePath processNodePath)
        {
            try
            {
                // The connection the path takes out of the diverging node marks which branch the
                // inner section covers.
                var boundaryConnection = processNodePath.RetrieveNodeConnection(divergingNode);
                var innerSection = this.PathSection.CreateInnerSection(divergingNode, boundaryConnection);

                return new Scope(this.PathCollection, innerSection, this);
            }
            catch (System.Exception e)
            {
                Renravel.Common.ExceptionLogger.LogException(e, $"creating an inner scope for the node [{divergingNode}]");

                throw;
            }
        }

        /// <summary>
        /// Equality ignores OuterScope: two scopes match when their section and path collection
        /// match, and GetHashCode uses the same two members.
        /// </summary>
        public bool Equals(Scope other)
        {
            return
                Equals(this.PathSection, other.PathSection) &&
                Equals(this.PathCollection, other.PathCollection);
        }

        public override bool Equals(object otherObject)
        {
            if (otherObject == null)
            {
                return false;
            }

            if (ReferenceEquals(this, otherObject))
            {
                return true;
            }

            return otherObject is Scope other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((this.PathSection != null ? this.PathSection.GetHashCode() : 0) * 397) ^ (this.PathCollection != null ? this.PathCollection.GetHashCode() : 0);
            }
        }
    }
}
