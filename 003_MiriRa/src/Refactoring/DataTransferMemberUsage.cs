/*
 * Records one place where a member is used inside a data transfer definition, holding the
 * definition, the location within it and the kind of usage. It takes part in the visitor pattern
 * through two Accept entry points. The general IFoundUsage one narrows the visitor and forwards to
 * the member-visitor one, which calls the visitor's Visit with this object. Both log any exception
 * and rethrow it.
 */
using System;
using System.Diagnostics;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;

namespace MiriRa.Refactoring
{
    public class DataTransferMemberUsage : IFoundUsage<IMemberUsageVisitor>, IFoundUsage
    {
        public bool IsPassive { get; set; }
        /// <summary>
        /// This is read through to the definition on each access, so it follows the definition's
        /// current display name.
        /// </summary>
        public string DisplayName { get { return DataTransferDefinition.DisplayName; } }
        public IUsageLocation UsageLocation { get; private set; }
        public UsageType UsageType { get; private set; }

        public IDataTransferDefinition DataTransferDefinition { get; private set; }

        [DebuggerNonUserCode]
        public DataTransferMemberUsage([NotNull] IDataTransferDefinition dataTransferDefinition, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(dataTransferDefinition, "dataTransferDefinition");
            Guard.NullArgument(usageLocation, "usageLocation");
            DataTransferDefinition = dataTransferDefinition;
            UsageLocation = usageLocation;
            UsageType = usageType;
        }

        [DebuggerNonUserCode]
        public void Accept(IMemberUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        [DebuggerNonUserCode]
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException for a visitor that is not an
                // IMemberUsageVisitor. Exceptions raised inside Visit are logged by the inner
                // Accept and then logged again here.
                Accept((IMemberUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            return string.Format("DataTransferDefinition: {0}, UsageLocation: {1}, UsageType: {2}", DataTransferDefinition, UsageLocation, UsageType);
        }
    }
}
