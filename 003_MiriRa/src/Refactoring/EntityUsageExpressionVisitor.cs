/*
 * Walks an expression tree and records each place where an expression's data type matches an
 * entity usage search criterion. Member access, identifier and enumeration expressions are each
 * tested against the criterion. On a match, a usage object is added to an ordered set, and then
 * the base visit continues the walk. Every recorded usage carries the root expression and usage
 * location given to the constructor, so one instance serves a single root expression. Callers read
 * the results through FoundUsages after the walk.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Common;
    using Renravel.Common.Collection;
    using Entity;
    using Expression;

    /// <summary>
    /// Visits expressions to find entity usages.
    /// </summary>
    public class EntityUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        private readonly EntityUsageSearchCriterion entityUsageSearchCriterion;
        /// <summary>
        /// Stores matches typed to the entity usage visitor; FoundUsages exposes them through the
        /// wider IFoundUsage interface.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage<IEntityUsageVisitor>> foundUsages;
        private readonly IExpression rootExpression;
        private readonly IUsageLocation usageLocation;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityUsageExpressionVisitor"/> class.
        /// </summary>
        /// <param name="entityUsageSearchCriterion">
        /// The entity Usage Search Criterion.
        /// </param>
        /// <param name="rootExpression">
        /// The root Expression.
        /// </param>
        /// <param name="usageLocation">
        /// The usage Location.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityUsageExpressionVisitor(EntityUsageSearchCriterion entityUsageSearchCriterion, IExpression rootExpression, IUsageLocation usageLocation)
        {
            this.foundUsages = new OrderedHashSet<IFoundUsage<IEntityUsageVisitor>>();
            this.usageLocation = usageLocation;
            this.rootExpression = rootExpression;
            this.entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        /// <summary>
        /// Gets the found usages.
        /// </summary>
        /// <value>The found usages.</value>
        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            // Each read casts every stored usage to IFoundUsage and wraps the result as a
            // read-only collection.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.foundUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        /// <summary>
        /// Visits the member access expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // Check to see if the owner is an identifier expression. If so it is a search result otherwise not
                IIdentifierExpression identifierExpression = expression.Member as IIdentifierExpression;
                // When Member is not itself an identifier, the code looks one level deeper: if
                // Member is a nested member access, that access's Owner is tested instead.
                if (identifierExpression == null)
                {
                    IMemberAccessExpression memberAccessExpress = expression.Member as IMemberAccessExpression;
                    if (memberAccessExpress != null)
                    {
                        identifierExpression = memberAccessExpress.Owner as IIdentifierExpression;
                    }
                }

                // Identifiers without a resolved DataType are skipped because the criterion
                // matches on the type.
                if (identifierExpression != null && identifierExpression.DataType != null)
                {
                    UsageType usageType;
                    IEntityDefinition entityDefinition;
                    if (this.entityUsageSearchCriterion.IsMatch(identifierExpression.DataType,
                                                                out usageType,
                                                                out entityDefinition))
                    {
                        // The usage records the identifier that matched, not the enclosing member
                        // access.
                        this.foundUsages.Add(new ExpressionMemberUsage(this.rootExpression,
                                                                       identifierExpression,
                                                                       this.usageLocation,
                                                                       usageType));
                    }
                }

                // Base traversal runs after the check, so nested member accesses and identifiers
                // are visited and tested as well.
                base.Visit(expression);
            }
            catch (Exception exception)
            {
                // Rethrowing with throw keeps the stack trace. Every override wraps base.Visit
                // this way, so a failure deep in the tree is logged again by each enclosing visit
                // as it propagates up.
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits the identifier expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                // Identifiers are matched through ProcessExpression, which records the matched
                // entity definition rather than the identifier expression.
                this.ProcessExpression(expression);
                base.Visit(expression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Called when [enumeration expression].
        /// </summary>
        /// <param name="expression">The expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IEnumerationExpression expression)
        {
            try
            {
                UsageType usageType;
                IEntityDefinition entityDefinition;
                if (this.entityUsageSearchCriterion.IsMatch(expression.DataType, out usageType, out entityDefinition))
                {
                    // Enumeration matches record the enumeration expression itself as the usage.
                    this.foundUsages.Add(new ExpressionEnumUsage(this.rootExpression, expression, this.usageLocation, usageType));
                }

                base.Visit(expression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Processes the identifier.
        /// </summary>
        /// <param name="expression">The expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessExpression(IExpression expression)
        {
            // A null expression or an expression with no DataType yields no usage.
            if (expression != null && expression.DataType != null)
            {
                UsageType usageType;
                IEntityDefinition entityDefinition;
                if (this.entityUsageSearchCriterion.IsMatch(expression.DataType, out usageType, out entityDefinition))
                {
                    // Unlike the member and enum paths, this usage keeps the entity definition
                    // returned by the criterion alongside the root expression and location.
                    this.foundUsages.Add(new ExpressionEntityUsage(entityDefinition, this.rootExpression, this.usageLocation, usageType));
                }
            }
        }
    }
}
