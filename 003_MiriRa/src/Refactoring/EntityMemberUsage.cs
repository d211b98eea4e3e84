/*
 * Describes a found use of a member inside an entity definition: which entity, where in it, and
 * what kind of usage, plus a settable passive marker. Visitors reach it either through the typed
 * Accept or through the IFoundUsage interface. The interface path casts the visitor to
 * IMemberUsageVisitor and forwards, and each path logs and rethrows failures.
 */
using System;
using System.Diagnostics;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;

namespace MiriRa.Refactoring
{
    public class EntityMemberUsage : IFoundUsage<IMemberUsageVisitor>, IFoundUsage
    {
        public IEntityDefinition EntityDefinition { get; private set; }
        public bool IsPassive { get; set; }
        public string DisplayName 
        { 
            // This delegates to the entity each time, so no display name is cached.
            get { return EntityDefinition.DisplayName; } 
        }

        public IUsageLocation UsageLocation { get; private set; }
        public UsageType UsageType { get; private set; }

        [DebuggerNonUserCode]
        public EntityMemberUsage([NotNull] IEntityDefinition entityDefinition, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            // The guards keep both references non-null for the object's lifetime, which
            // DisplayName relies on.
            Guard.NullArgument(entityDefinition, "entityDefinition");
            Guard.NullArgument(usageLocation, "usageLocation");
            EntityDefinition = entityDefinition;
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
                // A visitor that does not implement IMemberUsageVisitor makes this cast throw
                // InvalidCastException.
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
            return string.Format("EntityDefinition: {0}, UsageLocation: {1}, UsageType: {2}", EntityDefinition, UsageLocation, UsageType);
        }
    }
}
