using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Defines an implementation of <see cref="SearchCriterion" /> that is used to search for view element containers.
    /// </summary>
    public class ViewUsageSearchCriterion : SearchCriterion
    {
        #region Fields

        private readonly IViewElementContainerDefinition m_viewElementContainerToFind;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewUsageSearchCriterion" /> class.
        /// </summary>
        /// <param name="viewElementContainerToFind">The view element container to find.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewUsageSearchCriterion([NotNull] IViewElementContainerDefinition viewElementContainerToFind)
        {
            Guard.NullArgument(viewElementContainerToFind, nameof(viewElementContainerToFind));
            m_viewElementContainerToFind = viewElementContainerToFind;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified type definition is a match for this criterion.
        /// </summary>
        /// <param name="typeDefinition">The type definition.</param>
        /// <param name="locationType">Location type to which the criterion must adhear.</param>
        /// <param name="usageType">Output. The usage type if a usage is found.</param>
        /// <param name="foundViewElementContainerDefinition">Output. Reference to the view element container that is being sourced to determine the match.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsMatch([NotNull] ITypeDefinition typeDefinition, UsageLocationType locationType, out UsageType usageType, out IViewElementContainerDefinition foundViewElementContainerDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, nameof(typeDefinition));
                usageType = UsageType.None;
                // Only the primary part of a possibly compound type id is used for the lookup, so
                // derived type ids resolve to their owning model.
                foundViewElementContainerDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.ExtractPrimaryIdentifier(typeDefinition.Id)) as IViewElementContainerDefinition;
                if (foundViewElementContainerDefinition != null)
                {
                    return IsMatch(foundViewElementContainerDefinition, locationType, out usageType);
                }
                // A type whose model is not a view element container never matches, and the out
                // value is then null.
                return false;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified view element container definition is a match for this criterion.
        /// </summary>
        /// <param name="viewElementContainerDefinition">The view element container definition.</param>
        /// <param name="locationType">Location type to which the criterion must adhear.</param>
        /// <param name="usageType">Output. The usage type if a usage is found.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsMatch([NotNull] IViewElementContainerDefinition viewElementContainerDefinition, UsageLocationType locationType,  out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(viewElementContainerDefinition, nameof(viewElementContainerDefinition));
                usageType = UsageType.None;
                // Matching is by Id, not by reference, so a separately loaded copy of the same
                // container still matches.
                if (viewElementContainerDefinition.Id == m_viewElementContainerToFind.Id)
                {
                    // Only a container-definition location yields the reverse-standard usage type;
                    // every other location type is reported as legacy.
                    usageType = (locationType == UsageLocationType.ViewElementContainerDefinition)
                        ? UsageType.ReverseStandardAssociationsOnly
                        : UsageType.Legacy;
                    return true;
                }

                var extendedViewElementPackDefinition = m_viewElementContainerToFind as IExtendedViewElementPackDefinition;
                // A match on the container this pack was merged from returns true but leaves the
                // usage type at None.
                if (extendedViewElementPackDefinition != null && extendedViewElementPackDefinition.MergedFromId == viewElementContainerDefinition.Id)
                {
                    return true;
                }

                return false;
            } catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format("ViewElementContainerToFind: {0}", m_viewElementContainerToFind);
        }
        #endregion
    }
}
