#region

using MiriRa.BoundedContext;
using MiriRa.Expression;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// A lookup criterion that makes up a where/match part of a data or list retrieval.
    /// </summary>
    /// <example>
    /// The criterion "x" in the lookup L{Vehicles, x}
    /// </example>
    public interface ILookupCriterion
    {
        /// <summary>
        /// The expression that redirects the member access towards the lookup instruction.
        /// </summary>
        /// <example>
        /// The expression "Vehicles" in the lookup L{Vehicles, x}
        /// </example>
        IExpression CriteriaMember { get; }

        /// <summary>
        /// The expression that represents the actual criteria.
        /// </summary>
        /// <example>
        /// The expression "x" in the lookup L{Vehicles, x}
        /// </example>
        BooleanExpression CriteriaExpression { get; }

        /// <summary>
        /// The name of the property on the component model definition that will conform to the expression.
        /// </summary>
        /// <example>
        /// MemberName for C{I => I.Count} is "Count"
        /// </example>
        string MemberName { get; }

        /// <summary>
        /// The context the criterion was built in, used when resolving its expressions.
        /// </summary>
        IOperatingContext OperatingContext { get; }

        /// <summary>
        /// When there is an outer criteria that contains this criteria, this returns the containing criteria.
        /// </summary>
        LookupCriterion OuterCriterion { get; }

        /// <summary>
        /// Dispatches to the overload that matches the concrete criterion class.
        /// </summary>
        void Accept(ILookupCriterionVisitor lookupCriterionVisitor);
    }
}
