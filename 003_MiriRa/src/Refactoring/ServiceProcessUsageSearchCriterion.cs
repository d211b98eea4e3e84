namespace MiriRa.Refactoring
{
    using System;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using MiriRa.Common;
    using MiriRa.TypeDefinition;
    using MiriRa.WebService;

    /// <summary>
    /// A <see cref="SearchCriterion"/> for a <see cref="IServiceProcessDefinition">service process definition</see>.
    /// </summary>
    public class ServiceProcessUsageSearchCriterion : SearchCriterion
    {
        /// <summary>
        /// The definition whose usages are sought; matching compares only its Id, so another
        /// instance with the same Id also matches.
        /// </summary>
        private readonly IServiceProcessDefinition m_ServiceProcessDefinitionToFind;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceProcessUsageSearchCriterion"/> class.
        /// </summary>
        /// <param name="serviceProcessDefinitionToFind">The service process definition to find.</param>
        public ServiceProcessUsageSearchCriterion([NotNull] IServiceProcessDefinition serviceProcessDefinitionToFind)
        {
            // Rejecting null here lets both IsMatch overloads read the target's Id without a null
            // check.
            Guard.NullArgument(serviceProcessDefinitionToFind, nameof(serviceProcessDefinitionToFind));

            m_ServiceProcessDefinitionToFind = serviceProcessDefinitionToFind;
        }

        /// <summary>
        /// Determines whether if criterion is a match for the specified type definition.
        /// </summary>
        /// <param name="typeDefinition">The type definition to evaluate.</param>
        /// <param name="locationType">The location type.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <param name="foundServiceProcessDefinition">The <see cref="IServiceProcessDefinition"/> found during the match criterion check.</param>
        /// <returns>
        /// <c>true</c> if a match is found, otherwise <c>false</c>.
        /// </returns>
        public bool IsMatch([NotNull] ITypeDefinition typeDefinition, UsageLocationType locationType, out UsageType usageType, out IServiceProcessDefinition foundServiceProcessDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, nameof(typeDefinition));

                usageType = UsageType.None;

                // The model is looked up by the primary part of the type definition's Id, so a
                // type definition matches through the model it comes from, not by its own Id.
                var retrievedModel = ModelDefinitionServicesUtil.FindModelById(Identifier.ExtractPrimaryIdentifier(typeDefinition.Id));
                // Any other kind of model, or no model at all, leaves the out value null and the
                // method returns false.
                foundServiceProcessDefinition = retrievedModel as IServiceProcessDefinition;
                if (foundServiceProcessDefinition != null)
                {
                    return IsMatch(foundServiceProcessDefinition, locationType, out usageType);
                }

                return false;
            }
            catch (Exception exception)
            {
                // The exception is logged with this criterion's text and then rethrown unchanged
                // to the caller.
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        /// <summary>
        /// Determines whether if criterion is a match for the specified service process definition.
        /// </summary>
        /// <param name="serviceProcessDefinition">The service process definition to evaluate.</param>
        /// <param name="locationType">The location type.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns>
        /// <c>true</c> if a match is found, otherwise <c>false</c>.
        /// </returns>
        public bool IsMatch([NotNull] IServiceProcessDefinition serviceProcessDefinition, UsageLocationType locationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(serviceProcessDefinition, nameof(serviceProcessDefinition));

                usageType = UsageType.None;

                // Equality is by Id alone; the location type is accepted but does not affect the
                // result.
                if (serviceProcessDefinition.Id == m_ServiceProcessDefinitionToFind.Id)
                {
                    // Every match is reported as a simple reference.
                    usageType = UsageType.Reference;

                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Used in the exception logs of both IsMatch overloads, so it names the definition
            // being sought.
            return string.Format("ServiceProcessDefinitionToFind: {0}", m_ServiceProcessDefinitionToFind);
        }
    }
}
