/*
 * Rewrites view references to a given name and registers each model it changes with the
 * refactoring session. Only expression usages whose expression is a system enumeration with an
 * identifier property chain are rewritten. Container and entity view usages are ignored, and
 * variable assignment usages recurse into their name and value parts.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Expression;

    public class RenameViewUsageVisitor : IViewUsageVisitor, IUsageVisitor
    {
        #region Fields and Properties
        private readonly string newViewName;
        private readonly ModelDefinitionRefactoringSession refactoringSession;

        #endregion

        #region Constructors
        /// <summary>
        /// Both arguments are guarded, so the session is never null when a visit registers a
        /// changed model.
        /// </summary>
        public RenameViewUsageVisitor([NotNull] string newViewName, [NotNull] ModelDefinitionRefactoringSession refactoringSession)
        {
            Guard.EmptyArgument(newViewName, nameof(newViewName));
            Guard.NullArgument(refactoringSession, nameof(refactoringSession));
            this.newViewName = newViewName;
            this.refactoringSession = refactoringSession;
        }
        #endregion
        #region Methods, Implementation
        public void Visit(ViewElementContainerViewUsage viewElementContainerViewUsage)
        {
        }
        public void Visit(EntityViewUsage entityViewUsage)
        {
        }

        public void Visit(ExpressionViewUsage viewUsage)
        {
            try
            {
                // If the expression is not a system enumeration, or its property chain is not an
                // identifier, the usage is left unchanged and its model is not registered.
                if (viewUsage.Expression is ISystemEnumerationExpression enumerationExpression)
                {
                    if (enumerationExpression.PropertyChain is IIdentifierExpression expression)
                    {
                        expression.StringValue = this.newViewName;
                        this.refactoringSession.AddUpdateModelTarget(viewUsage.UsageLocation.ModelDefinition);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", viewUsage);
                throw;
            }
        }

        public void Visit([NotNull] VariableAssignmentItemUsage variableAssignmentItemUsage)
        {
            try
            {
                Guard.NullArgument(variableAssignmentItemUsage, nameof(variableAssignmentItemUsage));
                // Name usages are visited first, then value usages, each one dispatched back
                // through this visitor so that nested view expressions are reached.
                foreach (IFoundUsage foundUsage in variableAssignmentItemUsage.NameUsages)
                {
                    foundUsage.Accept(this);
                }
                foreach (IFoundUsage foundUsage in variableAssignmentItemUsage.ValueUsages)
                {
                    foundUsage.Accept(this);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", variableAssignmentItemUsage);
                throw;
            }
        }
        #endregion
    }
}
