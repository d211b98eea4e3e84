/*
 * Records a member usage found inside a view or view element pack. It holds the container, the
 * location of the use and its usage type, and takes its display name from the container. The
 * general visitor entry point casts to the member-usage visitor and forwards to the typed Accept,
 * which calls the visitor's overload for this class. IsPassive is the only member that can change
 * after construction.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    public class ViewMemberUsage : IFoundUsage<IMemberUsageVisitor>
    {
        public IViewElementContainerDefinition ViewElementContainerDefinition { get; private set; }

        public bool IsPassive { get; set; }

        public string DisplayName
        {
            get { return ViewElementContainerDefinition.DisplayName; }
        }

        public IUsageLocation UsageLocation { get; private set; }

        public UsageType UsageType { get; private set; }

        public ViewMemberUsage([NotNull] IViewElementContainerDefinition viewElementContainerDefinition, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(viewElementContainerDefinition, "viewElementContainerDefinition" );
            Guard.NullArgument(usageLocation, "usageLocation" );
            ViewElementContainerDefinition = viewElementContainerDefinition;
            UsageLocation = usageLocation;
            UsageType = usageType;
        }

        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // A visitor that is not a member-usage visitor fails this cast with
                // InvalidCastException. An exception from Visit is logged first by the inner
                // Accept and again here.
                Accept((IMemberUsageVisitor) usageVisitor);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        public void Accept(IMemberUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }
    }
}
