using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using System;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Defines the <see cref="QueryServiceUsageSearchCriterion" />
    /// </summary>
    public class QueryServiceUsageSearchCriterion : SearchCriterion
    {
        /// <summary>
        /// Gets or sets the QueryServiceToFind
        /// </summary>
        public IQueryServiceDefinition QueryServiceToFind { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceUsageSearchCriterion"/> class.
        /// </summary>
        /// <param name="queryServiceToFind">The queryServiceToFind<see cref="IQueryServiceDefinition"/></param>
        public QueryServiceUsageSearchCriterion([NotNull] IQueryServiceDefinition queryServiceToFind)
        {
            // Non-null query service is required because IsMatch reads its Id on every call.
            Guard.NullArgument(queryServiceToFind, nameof(queryServiceToFind));

            QueryServiceToFind = queryServiceToFind;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public override string ToString()
        {
            return $"{nameof(QueryServiceToFind)}: {QueryServiceToFind}";
        }

        /// <summary>
        /// The IsMatch
        /// </summary>
        /// <param name="dataType">The dataType<see cref="ITypeDefinition"/></param>
        /// <param name="usageType">The usageType<see cref="UsageType"/></param>
        /// <param name="matchingQueryServiceDefinition">The matchingQueryServiceDefinition<see cref="IQueryServiceDefinition"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool IsMatch(ITypeDefinition dataType, out UsageType usageType, out IQueryServiceDefinition matchingQueryServiceDefinition)
        {
            try
            {
                Guard.NullArgument(dataType, nameof(dataType));

                // The out values are set before the Id comparison so every non-throwing path
                // returns None and null when nothing matches.
                matchingQueryServiceDefinition = null;
                usageType = UsageType.None;

                // One level is unwrapped here, and again when the matching definition is read; a
                // type nested deeper than that is not looked through for the comparison.
                var innerMostDataType = dataType.InnerTypeDefinition;

                // Matching is by Id, not by reference, so a different instance describing the same
                // query service still counts.
                if (Equals(innerMostDataType.Id, QueryServiceToFind.Id))
                {
                    usageType = UsageType.Reference;
                    // The as cast yields null when the model definition is not a query service,
                    // and QueryServiceUsage then throws for the null definition.
                    matchingQueryServiceDefinition = innerMostDataType.InnerTypeDefinition.ModelDefinition as IQueryServiceDefinition;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }
    }
}
