using System;

using Renravel.Common;
using MiriRa.TypeDefinition;
using MiriRa.View;

using Guard = Renravel.Common.Utility.Guard;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents a <see cref="ViewDiagramNode"/> criterion that will be used when finding usages.
    /// </summary>
    public class ViewElementContainerNodeUsageSearchCriterion : SearchCriterion
    {
        #region Variables

        private ViewDiagramNode viewDiagramNode;
        private IUsageSearchScope searchScope;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="IUsageSearchScope"/> that indicates what sub items in the model will be searched.
        /// </summary>
        public override IUsageSearchScope SearchScope
        {
            // The default scope is created lazily on first read and cached. This requires that the
            // node's OwnerModelDefinition is an IViewElementContainerDefinition, or the cast
            // throws on that first read. Setting null makes the next read rebuild the default.
            get { return searchScope ?? (searchScope = new ViewElementContainerNodeUsageSearchScope((IViewElementContainerDefinition)ViewDiagramNode.OwnerModelDefinition)); }
            set { searchScope = value; }
        }

        /// <summary>
        /// Gets the <see cref="ViewDiagramNode" /> that will be used to find references in the view.
        /// </summary>
        public ViewDiagramNode ViewDiagramNode
        {
            get { return viewDiagramNode; }
            private set { viewDiagramNode = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="viewDiagramNode">The <see cref="ViewDiagramNode" /> that will be used to find references in the view</param>
        public ViewElementContainerNodeUsageSearchCriterion(ViewDiagramNode viewDiagramNode)
        {
            // Null is rejected here. Because of this, the ViewDiagramNode reads in IsMatch and
            // SearchScope can never see null.
            Guard.NullArgument(viewDiagramNode, nameof(viewDiagramNode));

            ViewDiagramNode = viewDiagramNode;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Does the expression match this criterion instance?
        /// </summary>
        /// <param name="expressionValue">The value of the expression.</param>
        /// <param name="expressionDataType">The <see cref="ITypeDefinition"/> associated with the expression.</param>
        /// <param name="usageType">The type of usage that was found.</param>
        /// <returns>True if the expression matches the criterion.</returns>
        public bool IsMatch(string expressionValue, ITypeDefinition expressionDataType, out UsageType usageType)
        {
            try
            {
                // The out parameter is set first so that it has a defined value (None) on every
                // return path, including a non-match.
                usageType = UsageType.None;

                var expressionDataTypeAsComplex = expressionDataType as ComplexTypeDefinition;

                if (expressionDataTypeAsComplex != null)
                {
                    // Only complex types whose Source is a ViewDiagramNode can match. Any other
                    // data type, including null, returns false with None.
                    var dataModelNode = expressionDataTypeAsComplex.Source as ViewDiagramNode;
                    // Both the name and the Id must agree. An identifier with the right name whose
                    // type points to a different node with the same name is not a match, and a
                    // renamed reference to the same node (different text) is not a match either.
                    if (dataModelNode != null && expressionValue == ViewDiagramNode.Name && dataModelNode.Id == ViewDiagramNode.Id)
                    {
                        usageType = UsageType.Reference;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }
        #region Housekeeping Methods

        /// <summary>
        /// Gets a string representation of the <see cref="ViewElementContainerNodeUsageSearchCriterion"/>.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            return $"ViewDiagramNode: {ViewDiagramNode}";
        }
        #endregion Housekeeping Methods

        #endregion Methods
    }
}
