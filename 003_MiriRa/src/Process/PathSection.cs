using System;
using System.Collections.Generic;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
    /// <summary>
    /// Process path section
    /// </summary>
    public class PathSection
    {
        /// <summary>
        /// Each inner section pushes one boundary on a cloned stack. The bottom entry of the root
        /// section is null.
        /// </summary>
        private readonly Stack<PathSectionBoundary> sectionBoundaries;

        /// <summary>
        /// Gets the process node where the path originally diverged
        /// </summary>
        public IProcessNode PointOfOrigin
        {
            get
            {
                // Peek returns the innermost boundary; for the root section it is the null
                // sentinel, so the result is null.
                if (sectionBoundaries.IsNotEmpty())
                {
                    var divergingLocation = sectionBoundaries.Peek();
                    if (divergingLocation != null)
                    {
                        return divergingLocation.DivergingNode;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the outer section
        /// </summary>
        public PathSection OuterSection { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="PathSection" /> class.
        /// </summary>
        public PathSection()
        {
            sectionBoundaries = new Stack<PathSectionBoundary>();
            // The null sentinel makes the root non-empty while contributing nothing to the hash.
            sectionBoundaries.Push(null);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PathSection" /> class.
        /// </summary>
        /// <param name="sectionBoundaries">The section boundaries defining this section</param>
        /// <param name="outerSection">The section that this section is an inner section of.</param>
        private PathSection(Stack<PathSectionBoundary> sectionBoundaries, PathSection outerSection)
        {
            this.sectionBoundaries = sectionBoundaries;
            OuterSection = outerSection;
        }

        /// <summary>
        /// Creates a more specific scope section, that is, a <see cref="PathSection" />
        /// where a loop or decision occurs.
        /// </summary>
        /// <param name="divergingNode">The node where the path diverges</param>
        /// <param name="divergingConnection">The connection taken from the diverging node</param>
        /// <returns>A <see cref="PathSection" /> </returns>
        public PathSection CreateInnerSection(IProcessNode divergingNode, IDiagramConnection divergingConnection)
        {
            try
            {
                // The stack is cloned so that sibling branches from the same section do not share,
                // and cannot alter, each other's boundaries.
                var boundaries = sectionBoundaries.Clone();
                boundaries.Push(new PathSectionBoundary(divergingNode, divergingConnection));
                return new PathSection(boundaries, this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating a more specific scope using [{0}]", divergingNode);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="PathSection"/> is equal to the current <see cref="PathSection"/>.
        /// </summary>
        /// <param name="other">The <see cref="PathSection"/> to compare with the current <see cref="PathSection"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="PathSection"/> is equal to the current <see cref="PathSection"/>; otherwise, <c>false</c>.</returns>
        public bool Equals(PathSection other)
        {
            // Equality is based only on the hash, so distinct sections whose hashes collide
            // compare as equal.
            return other != null && Equals(GetHashCode(), other.GetHashCode());
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="otherObject">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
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
            return otherObject is PathSection asScope && Equals(asScope);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="System.Object" />.</returns>
        public override int GetHashCode()
        {
            var boundaryHashCode = 0;
            if (sectionBoundaries.IsNotEmpty())
            {
                foreach (var boundary in sectionBoundaries)
                {
                    if (boundary != null)
                    {
                        // XOR makes the hash independent of boundary order. Two identical
                        // boundaries cancel out: for example, the same boundary pushed twice gives
                        // 0, the same as the root section.
                        boundaryHashCode ^= boundary.GetHashCode() * 397;
                    }
                }
            }
            return boundaryHashCode;
        }
    }
}
