/*
 * Holds one found usage of an external reference: which definition is used, where it is used (the
 * usage location) and how it is used (the usage type). These three are fixed at construction; only
 * IsPassive can change afterwards. The class takes part in visitor double dispatch, routing both
 * the general and the external-reference-specific visitor to IExternalReferenceUsageVisitor.Visit.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    public class ExternalReferenceUsage : IFoundUsage<IExternalReferenceUsageVisitor>
    {        
        readonly IExternalReferenceDefinition _externalReferenceDefinition;
        readonly IUsageLocation _usageLocation;
        readonly UsageType _usageType;
        bool _isPassive;

        /// <summary>
        /// This settable flag has no effect inside the class. It starts false because the
        /// constructor never sets it.
        /// </summary>
        public bool IsPassive
        {
            get { return _isPassive; }
            set { _isPassive = value; }
        }

        public string DisplayName
        {
            // The display text is the referenced definition's qualified name, not the location.
            get { return ExternalReferenceDefinition.QualifiedName; }
        }

        public IUsageLocation UsageLocation
        {
            get { return _usageLocation; }
        }

        public UsageType UsageType
        {
            get { return _usageType; }
        }

        public IExternalReferenceDefinition ExternalReferenceDefinition
        {
            get { return _externalReferenceDefinition; }
        }

        public ExternalReferenceUsage(IExternalReferenceDefinition externalReferenceDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            _externalReferenceDefinition = externalReferenceDefinition;
            _usageType = usageType;
            _usageLocation = usageLocation;
        }

        public void Accept(IExternalReferenceUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", visitor, this);
                throw;
            }
        }

        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The general visitor is cast to the specific interface. A visitor that does not
                // implement that interface raises InvalidCastException before the inner Accept
                // runs, and this catch logs and rethrows it.
                Accept((IExternalReferenceUsageVisitor)usageVisitor);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageVisitor, this);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("ExternalReferenceDefinition: {0}, UsageLocation: {1}, UsageType: {2}", ExternalReferenceDefinition, UsageLocation, UsageType);
        }
    }
}
