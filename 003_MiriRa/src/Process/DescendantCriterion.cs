using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;

namespace MiriRa.Process
{
    /// <summary>
    /// A nested criterion that targets an entity below the lookup's root in the inheritance chain.
    /// </summary>
    public class DescendantCriterion : ComplexCriterion
    {
        /// <summary>
        /// The name of the group of parameters which will contain values to use for comparison with this criterion
        /// value
        /// </summary>
        public override string DataGroup
        {
            get
            {
                // Uses the replacement entity's name, so the parameter group follows the replaced
                // type rather than the one declared.
                return DescendantEntity.FindReplacementEntity(OperatingContext).NormalizedName();
            }
        }

        /// <summary>
        /// The entity to which this criterion pertains
        /// </summary>
        public IEntityDefinition DescendantEntity { get; private set; }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="descendantEntity"></param>
        /// <param name="criteriaMember"></param>
        /// <param name="operatingContext"></param>
        /// <param name="criteriaExpression"></param>
        /// <param name="outerCriterion"></param>
        public DescendantCriterion([NotNull] IEntityDefinition descendantEntity, IExpression criteriaMember,
            BooleanExpression criteriaExpression, IOperatingContext operatingContext,
            LookupCriterion outerCriterion)
            : base(criteriaMember, criteriaExpression, operatingContext, outerCriterion)
        {
            // The descendant entity is required here, because DataGroup and the matching in
            // FindOrCreateDescendantCriterion depend on it.
            Guard.NullArgument(descendantEntity, "descendantEntity");

            DescendantEntity = descendantEntity;
        }

        /// <summary>
        /// Accept a visitor
        /// </summary>
        /// <param name="visitor"></param>
        public override void Accept(ILookupCriterionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception x)
            {
                ExceptionLogger.LogException(x, "processing criterion [{0}]", this);
                throw;
            }
        }
    }
}
