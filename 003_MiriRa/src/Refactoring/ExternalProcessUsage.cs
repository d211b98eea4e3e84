/*
 * Records a direct reference to an external process definition, with the location where it was
 * found and the usage type assigned by the search criterion. It takes part in the same visitor
 * scheme as the expression-based usage: IFoundUsage.Accept casts its visitor to
 * IExternalProcessUsageVisitor and forwards to the typed Accept, which calls Visit with this
 * instance. Equals and GetHashCode are not overridden, so each instance is distinct from every
 * other in sets and unions.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    public class ExternalProcessUsage : IFoundUsage<IExternalProcessUsageVisitor>
    {
        public string DisplayName
        {
            get
            {
                // The cast requires the definition to also implement INamespaceProvider; if it
                // does not, reading the name throws InvalidCastException.
                return ((INamespaceProvider)ExternalProcessDefinition).QualifiedName;
            }
        }

        public bool IsPassive { get; set; }

        public IUsageLocation UsageLocation { get; private set; }

        public UsageType UsageType { get; private set; }

        public IExternalProcessDefinition ExternalProcessDefinition { get; private set; }

        /// <summary>
        /// Only the definition is null-checked; the location is stored as given.
        /// </summary>
        public ExternalProcessUsage([NotNull] IExternalProcessDefinition externalProcessDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(externalProcessDefinition, nameof(externalProcessDefinition));
            ExternalProcessDefinition = externalProcessDefinition;
            UsageLocation = usageLocation;
            UsageType = usageType;
        }

        public void Accept(IExternalProcessUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // Passing a visitor of another kind makes this cast throw, and the exception is
                // logged and rethrown.
                Accept((IExternalProcessUsageVisitor)usageVisitor);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", usageVisitor);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("DisplayName: {0}, ExternalProcessDefinition: {1}, UsageLocation: {2}", DisplayName, ExternalProcessDefinition, UsageLocation);
        }
    }
}
