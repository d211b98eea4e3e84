#region Using Directives

using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

#endregion

namespace MiriRa.Refactoring
{    
    /// <summary>
    /// Models matching a service reference definition.
    /// </summary>
    public class ServiceReferenceUsageSearchCriterion : SearchCriterion
    {
        #region Properties
        
        /// <summary>
        /// Gets the service reference to find.
        /// </summary>
        /// <value>
        /// The service reference to find.
        /// </value>
        public IServiceReferenceDefinition ServiceReferenceToFind { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceReferenceUsageSearchCriterion" /> class.
        /// </summary>
        /// <param name="serviceReferenceToFind">The service reference to find.</param>
        public ServiceReferenceUsageSearchCriterion([NotNull] IServiceReferenceDefinition serviceReferenceToFind)
        {
            // Every match compares ids against this reference, so it must not be null.
            Guard.NullArgument(serviceReferenceToFind, "serviceReferenceToFind");

            ServiceReferenceToFind = serviceReferenceToFind;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified model definition is a match.
        /// </summary>
        /// <param name="serviceReferenceDefinition">The service reference definition.</param>
        /// <param name="locationType">Type of the location.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns><c>true</c> if the instance is a match; otherwise, <c>false</c>.</returns>
        public bool IsMatch([NotNull]IServiceReferenceDefinition serviceReferenceDefinition, UsageLocationType locationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(serviceReferenceDefinition, "serviceReferenceDefinition");

                usageType = UsageType.None;
                // Matching is by Id only, so a renamed reference still matches its old usages.
                if (serviceReferenceDefinition.Id == ServiceReferenceToFind.Id)
                {
                    // A match found on the reference definition itself counts as the type
                    // declaration; everywhere else it counts as a reference.
                    usageType = locationType == UsageLocationType.ServiceReferenceDefinition ? UsageType.Type : UsageType.Reference;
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

        /// <summary>
        /// Determines whether the specified  data transfer  definition is the expected model defintion match.
        /// </summary>
        /// <param name="dataTransferDefinition">The data transfer definition.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns><c>true</c> if it is the expected model defintion match; otherwise, <c>false</c>.</returns>
        public bool IsDataTransferMatch(IDataTransferDefinition dataTransferDefinition, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(dataTransferDefinition, "dataTransferDefinition");

                usageType = UsageType.None;
                // Equals is the static object form, so two ids that are both null compare as
                // equal. The originator must be set, or reading its Id throws.
                if (Equals(dataTransferDefinition.Originator.Id, ServiceReferenceToFind.Id))
                {
                    usageType = UsageType.Reference;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched as a data transfer", this);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified type definition is a match.
        /// </summary>
        /// <param name="typeDefinition">The type definition.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <param name="matchingDataTransferDefinition">The matching data transfer definition.</param>
        /// <returns><c>true</c> if the instance is a match; otherwise, <c>false</c>.</returns>
        public bool IsDataTransferMatch(ITypeDefinition typeDefinition, out UsageType usageType,
            out IDataTransferDefinition matchingDataTransferDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, "typeDefinition");

                matchingDataTransferDefinition = null;
                usageType = UsageType.None;
                // Only the inner type is checked, so a list of a data transfer type matches the
                // same way as the type itself.
                var innerTypeDefinition = typeDefinition.InnerTypeDefinition;
                if (innerTypeDefinition != null)
                {
                    var dataTransferDefinition = innerTypeDefinition.ModelDefinition as IDataTransferDefinition;
                    // The type matches when its inner model is a data transfer definition whose
                    // originator is the searched reference.
                    if (dataTransferDefinition != null && Equals(dataTransferDefinition.Originator.Id, ServiceReferenceToFind.Id))
                    {
                        usageType = UsageType.Reference;
                        matchingDataTransferDefinition = dataTransferDefinition;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched as a data transfer", this);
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
            return string.Format("ServiceReferenceToFind: {0}", ServiceReferenceToFind);
        }

        #endregion
    }
}
