using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.DataTransfer;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// search criteria for rest service security instance
    /// </summary>
    public class ServiceSecurityUsageSearchCriterion : SearchCriterion
    {
        #region Fields
        private readonly string m_securityName;
        private readonly IRestServiceReferenceDefinition m_serviceReferenceToFind;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceSecurityUsageSearchCriterion" /> class.
        /// </summary>
        /// <param name="serviceReferenceToFind">The web service reference.</param>
        /// <param name="securityName">The name of the rest security on the service.</param>
        public ServiceSecurityUsageSearchCriterion([NotNull] IRestServiceReferenceDefinition serviceReferenceToFind, [NotNull] string securityName)
        {
            Guard.NullArgument(serviceReferenceToFind, "serviceReferenceToFind");
            // An empty name would make the search useless, so empty is rejected as well as null.
            Guard.EmptyArgument(securityName, "securityName");

            m_securityName = securityName;
            m_serviceReferenceToFind = serviceReferenceToFind;
        } 
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the specified rest service reference definition is a match.
        /// </summary>
        /// <param name="restServiceReferenceDefinition">The rest service reference definition.</param>
        /// <param name="securityName">Name of the security.</param>
        /// <param name="usageLocationType">Type of the usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns><c>true</c> if the instance is a match; otherwise, <c>false</c>.</returns>
        public bool IsMatch([NotNull] IRestServiceReferenceDefinition restServiceReferenceDefinition, 
            [NotNull] string securityName, UsageLocationType usageLocationType, out UsageType usageType) 
        {
            try
            {
                Guard.NullArgument(restServiceReferenceDefinition, "restServiceReferenceDefinition");
                Guard.NullArgument(securityName, "securityName");
                usageType = UsageType.None;
                // The name and location type are checked first; usageType is set to Reference even
                // when the id check below then returns false.
                if (securityName == m_securityName && usageLocationType == UsageLocationType.RestServiceSecurityParameter)
                {
                    usageType = UsageType.Reference;
                    // Both the name and the id of the service reference must match, because the
                    // same security name can exist on other REST references.
                    return securityName == m_securityName && restServiceReferenceDefinition.Id == m_serviceReferenceToFind.Id;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if [{0}] on [{1}] is a match", securityName, restServiceReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified type definition is a match.
        /// </summary>
        /// <param name="securityContainerType">Type of the container.</param>
        /// <param name="securityName">Name of the security.</param>
        /// <param name="usageLocationType">Type of the usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns><c>true</c> if the instance is a match; otherwise, <c>false</c>.</returns>
        public bool IsMatch([NotNull] ITypeDefinition securityContainerType, [NotNull] string securityName, UsageLocationType usageLocationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(securityContainerType, "securityContainerType");
                Guard.NullArgument(securityName, "securityName");
                // The container type's primary identifier is used to look up its owning model; if
                // that model is not a REST service reference, nothing matches.
                IRestServiceReferenceDefinition restServiceReferenceDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.ExtractPrimaryIdentifier(securityContainerType.Id)) as IRestServiceReferenceDefinition;
                usageType = UsageType.None;
                return restServiceReferenceDefinition != null && IsMatch(restServiceReferenceDefinition, securityName, usageLocationType, out usageType);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if [{0}] on [{1}] is a match", securityName, securityContainerType);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return $"RestServiceReferenceDefinition: {m_serviceReferenceToFind}, SecurityName: {m_securityName}";
        } 
        #endregion
    }
}
