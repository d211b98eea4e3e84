/*
 * Records a service address found at some location together with its usage type, and routes
 * IServiceAddressUsageVisitor visitors to it through Accept. Unlike ExpressionServiceAddressUsage,
 * it keeps the address itself and does not override Equals. Two instances are therefore equal only
 * when they are the same object.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ServiceAddressUsage : IFoundUsage<IServiceAddressUsageVisitor>
    {
        private readonly IServiceAddress serviceAddress;
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        private bool isPassive;

        public IServiceAddress ServiceAddress
        {
            get { return serviceAddress; }
        }

        public string DisplayName
        {
            // Reads Name from the address given to the constructor.
            get { return serviceAddress.Name; }
        }

        public bool IsPassive
        {
            get { return isPassive; }
            // Settable after construction; this is the only state that changes.
            set { isPassive = value; }
        }

        public IUsageLocation UsageLocation
        {
            get { return usageLocation; }
        }

        public UsageType UsageType
        {
            get { return usageType; }
        }

        public ServiceAddressUsage(IServiceAddress serviceAddress, IUsageLocation usageLocation,
                                   UsageType usageType)
        {
            this.serviceAddress = serviceAddress;
            this.usageLocation = usageLocation;
            this.usageType = usageType;
        }

        public void Accept(IServiceAddressUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "[{0}] visiting [{1}]", visitor, this);
                throw;
            }
        }

        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // Casts to IServiceAddressUsageVisitor. A visitor lacking that interface throws
                // InvalidCastException, which is logged along with this usage and rethrown.
                Accept((IServiceAddressUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "[{0}] visiting [{1}]", usageVisitor, this);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("ServiceAddress: {0}, UsageLocation: {1}, UsageType: {2}", ServiceAddress, UsageLocation, UsageType);
        }
    }
}
