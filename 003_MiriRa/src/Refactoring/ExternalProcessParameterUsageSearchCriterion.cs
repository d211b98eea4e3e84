using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Class representing the search criteria for finding usages of a particular parameter for a particular external process.
    /// </summary>
    public class ExternalProcessParameterUsageSearchCriterion : SearchCriterion
    {
        #region Fields

        /// <summary>
        /// The target process, matched by Id, together with the parameter name, defines what counts
        /// as a usage.
        /// </summary>
        private readonly IExternalProcessDefinition m_ExternalProcessToFind;
        private readonly Identifier m_ParameterId;
        private readonly string m_ParameterName;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the external process to find.
        /// </summary>
        public IExternalProcessDefinition ExternalProcessToFind => this.m_ExternalProcessToFind;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessParameterUsageSearchCriterion"/> class.
        /// </summary>
        /// <param name="externalProcessToFind">The external process to find.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        public ExternalProcessParameterUsageSearchCriterion([NotNull] IExternalProcessDefinition externalProcessToFind, [NotNull] string parameterName, Identifier parameterId)
        {
            Guard.NullArgument(externalProcessToFind, nameof(externalProcessToFind));
            // An empty parameter name is rejected, so an empty name can never match.
            Guard.EmptyArgument(parameterName, nameof(parameterName));

            this.m_ExternalProcessToFind = externalProcessToFind;
            this.m_ParameterName = parameterName;
            // The identifier is stored but is not used in matching here; only the name and the
            // process Id are compared.
            this.m_ParameterId = parameterId;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Determines whether the external process definition matches.
        /// </summary>
        /// <param name="externalProcessDefinition">The external process definition.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterDataType">The parameter data type.</param>
        /// <param name="usageLocationType">Type of the usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        public bool IsMatch([NotNull] IExternalProcessDefinition externalProcessDefinition, [NotNull] string parameterName, [NotNull] ITypeDefinition parameterDataType, UsageLocationType usageLocationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(externalProcessDefinition, nameof(externalProcessDefinition));
                Guard.NullArgument(parameterName, nameof(parameterName));
                Guard.NullArgument(parameterDataType, nameof(parameterDataType));

                // The out value is set first, so callers get None whenever the method returns
                // false.
                usageType = UsageType.None;

                // A match needs the same process Id, exactly the same parameter name
                // (case-sensitive, ordinal), and a process-node location; a use found in an
                // expression fails the location check here.
                if (externalProcessDefinition.Id == this.m_ExternalProcessToFind.Id
                    && parameterName == this.m_ParameterName
                    && usageLocationType == UsageLocationType.ProcessNode)
                {
                    usageType = UsageType.Reference;

                    // The name was already compared above, so this always returns true.
                    return parameterName == this.m_ParameterName;
                }

                return false;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining if [{0}] on [{1}] is a match", parameterName, externalProcessDefinition);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the parameter container type matches.
        /// </summary>
        /// <param name="parameterContainerType">Type of the parameter container.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterDataType">The parameter data type.</param>
        /// <param name="usageLocationType">Type of the usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        public bool IsMatch(
            [NotNull] ITypeDefinition parameterContainerType,
            [NotNull] string parameterName,
            [NotNull] ITypeDefinition parameterDataType,
            UsageLocationType usageLocationType,
            out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(parameterContainerType, nameof(parameterContainerType));
                Guard.NullArgument(parameterName, nameof(parameterName));
                Guard.NullArgument(parameterDataType, nameof(parameterDataType));

                // The container type Id may hold more than the process id; the primary part is
                // taken to look up the external process definition.
                var primaryIdentifier = Identifier.ExtractPrimaryIdentifier(parameterContainerType.Id);
                // This depends on the globally current service; a type that does not resolve to an
                // external process gives null and therefore no match.
                var externalProcessDefinition = ExternalProcessDefinitionService.Current.FindById(primaryIdentifier);

                usageType = UsageType.None;

                //
                // It will be a reference only if the process definitions are the same, and were being used
                // as an input parameter.
                //
                return externalProcessDefinition != null && this.IsMatch(externalProcessDefinition, parameterName, parameterDataType, usageLocationType, out usageType);
            }
            catch (Exception e)
            {
                // The failure is logged together with the name and container type that were being
                // matched, then rethrown.
                ExceptionLogger.LogException(e, "determining if [{0}] on [{1}] is a match", parameterName, parameterContainerType);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return $"ExternalProcessDefinition: {this.m_ExternalProcessToFind}, ParameterName: {this.m_ParameterName}";
        }

        #endregion Methods
    }
}
