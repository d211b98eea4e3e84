/*
 * Decides whether a type definition or an external process definition refers to the one external
 * process being searched for, and reports the usage type when it does. The type-based overload
 * resolves the type's primary identifier to a model definition. If that model is an external
 * process definition, it defers to the definition-based overload, which compares ids. A match is
 * always reported as a Reference usage; a miss leaves the usage type at None.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ExternalProcessUsageSearchCriterion : SearchCriterion
    {
        private readonly IExternalProcessDefinition externalProcessDefinitionToFind;

        public ExternalProcessUsageSearchCriterion([NotNull] IExternalProcessDefinition externalProcessDefinitionToFind)
        {
            Guard.NullArgument(externalProcessDefinitionToFind, nameof(externalProcessDefinitionToFind));
            this.externalProcessDefinitionToFind = externalProcessDefinitionToFind;
        }

        public bool IsMatch([NotNull] ITypeDefinition typeDefinition, UsageLocationType locationType, out UsageType usageType, out IExternalProcessDefinition foundExternalProcessDefinition)
        {
            try
            {
                Guard.NullArgument(typeDefinition, nameof(typeDefinition));
                // Out parameters must be assigned on every path, and None is the answer for a
                // miss.
                usageType = UsageType.None;
                // Only the primary part of the type's id is looked up. A model of any other kind
                // becomes null through as, and the method then returns false.
                foundExternalProcessDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.ExtractPrimaryIdentifier(typeDefinition.Id)) as IExternalProcessDefinition;
                if (foundExternalProcessDefinition != null)
                {
                    return IsMatch(foundExternalProcessDefinition, locationType, out usageType);
                }
                return false;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        public bool IsMatch([NotNull] IExternalProcessDefinition externalProcessDefinition, UsageLocationType locationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(externalProcessDefinition, nameof(externalProcessDefinition));
                usageType = UsageType.None;
                // Compares the Id values with ==, not the two definition objects.
                if (externalProcessDefinition.Id == externalProcessDefinitionToFind.Id)
                {
                    usageType = UsageType.Reference;
                    return true;
                }
                return false;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);
                throw;
            }
        }

        public override string ToString()
        {
            // Used in the exception log messages above.
            return string.Format("ExternalProcessDefinitionToFind: {0}", externalProcessDefinitionToFind);
        }
    }
}
