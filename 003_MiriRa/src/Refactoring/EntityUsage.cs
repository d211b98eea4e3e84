/*
 * Holds one found entity usage: the entity, where it was found and how it is used, all fixed at
 * construction, plus a settable IsPassive flag. Visitors reach it through either Accept overload.
 * The untyped overload casts the visitor and forwards to the typed one, and both log a failure
 * before rethrowing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents a single usage of an entity in a model definition.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "In this case inheritance is needed.")]
    public class EntityUsage : IFoundUsage<IEntityUsageVisitor>
    {
        private readonly IEntityDefinition entityDefinition;

        private readonly IUsageLocation usageLocation;

        private readonly UsageType usageType;

        /// <summary>
        /// The only mutable state; nothing in this class reads or changes it apart from the
        /// property.
        /// </summary>
        private bool isPassive;

        public bool IsPassive
        {
            get { return isPassive; }
            set { isPassive = value; }
        }

        public string DisplayName
        {
            // Needs a non-null stored definition, since the constructor accepts whatever it is
            // given.
            get => EntityDefinition.QualifiedName;
        }

        public IEntityDefinition EntityDefinition
        {
            get { return entityDefinition; }
        }

        public IUsageLocation UsageLocation
        {
            get { return usageLocation; }
        }

        public UsageType UsageType
        {
            get { return usageType; }
        }

        public EntityUsage(IEntityDefinition entityDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            this.entityDefinition = entityDefinition;
            this.usageType = usageType;
            this.usageLocation = usageLocation;
        }

        public void Accept(IEntityUsageVisitor visitor)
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
                // A visitor that does not implement IEntityUsageVisitor fails here with
                // InvalidCastException. An error raised inside the visitor passes through both
                // catch blocks, so it is logged twice before reaching the caller.
                Accept((IEntityUsageVisitor)usageVisitor);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "[{0}] visiting [{1}]", usageVisitor, this);
                throw;
            }
        }

        public override string ToString()
        {
            // This text is what the Accept log messages show for the usage.
            return $"EntityDefinition: {EntityDefinition}, UsageLocation: {UsageLocation}, UsageType: {UsageType}";
        }
    }
}
