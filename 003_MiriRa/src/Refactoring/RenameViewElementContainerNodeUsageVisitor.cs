/*
 * Writes a new name into each found usage of a view element container node, implementing the
 * visitor interfaces for node usages and parameter usages. The refactoring task creates it with
 * the new name and the session, and each usage's Accept dispatches to one of the Visit overloads.
 * Expression usages get their string value overwritten, and process parameter usages get either
 * their identifier text or their member name replaced. Process, service and external usages are
 * left unchanged. Variable assignment usages recurse into their parts with this same visitor. Only
 * the parameter overloads register models with the session themselves.
 */
namespace MiriRa.Refactoring
{
    using System;
    using MiriRa.Expression;
    using MiriRa.View;
    using MiriRa.TypeDefinition;
    using Renravel.Common.Attribute;
    using Renravel.Common;
    using Renravel.Common.Utility;
    public class RenameViewElementContainerNodeUsageVisitor : IViewElementContainerNodeUsageVisitor, IParameterUsageVisitor, IUsageVisitor
    {
        #region Fields & Properties
        private readonly string newName;
        private readonly ModelDefinitionRefactoringSession refactoringSession;
        #endregion

        #region Constructors
        /// <summary>
        /// Only the name is guarded; the session is stored as given, so a null session fails only
        /// when a parameter overload calls AddUpdateModelTarget.
        /// </summary>
        public RenameViewElementContainerNodeUsageVisitor([NotNull] string newName, ModelDefinitionRefactoringSession refactoringSession)
        {
            Guard.EmptyArgument(newName, nameof(newName));
            this.newName = newName;
            this.refactoringSession = refactoringSession;
        }
        #endregion
        #region Methods

        public void Visit([NotNull] VariableAssignmentItemUsage usage)
        {
            try
            {
                Guard.NullArgument(usage, nameof(usage));
                // Name usages are visited before value usages. Each nested usage dispatches back
                // into this visitor, so nested variable assignments are walked recursively.
                foreach (IFoundUsage foundUsage in usage.NameUsages)
                {
                    foundUsage.Accept(this);
                }
                foreach (IFoundUsage foundUsage in usage.ValueUsages)
                {
                    foundUsage.Accept(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", usage);
                throw;
            }
        }

        public void Visit(ProcessViewElementContainerNodeUsage usage)
        {
        }

        /// <summary>
        /// Visit a usage of a View Element Container Node through an expression.
        /// Replaces the node name with a new name.
        /// </summary>
        public void Visit(ExpressionViewElementContainerNodeUsage usage)
        {
            try
            {
                // This overload does not call AddUpdateModelTarget. The owning model gets
                // registered only because the task registers each target's model definition after
                // Accept returns.
                usage.NodeUsageExpression.StringValue = newName;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", usage);
                throw;
            }
        }
        public void Visit([NotNull] ExpressionParameterUsage expressionParameterUsage)
        {
            try
            {
                Guard.NullArgument(expressionParameterUsage, nameof(expressionParameterUsage));
                expressionParameterUsage.MemberExpression.StringValue = newName;
                // Registers the model definition at the usage location, in addition to whatever
                // the caller registers for the target.
                refactoringSession.AddUpdateModelTarget(expressionParameterUsage.UsageLocation.ModelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", expressionParameterUsage);
                throw;
            }
        }

        public void Visit(ExpressionServiceParameterUsage expressionServiceParameterUsage)
        {
        }

        public void Visit(ExpressionExternalProcessParameterUsage expressionExternalProcessParameterUsage)
        {
        }
        public void Visit([NotNull] ProcessParameterUsage processParameterUsage)
        {
            try
            {
                Guard.NullArgument(processParameterUsage, nameof(processParameterUsage));
                // An identifier expression takes precedence: its text is replaced. Only when the
                // expression is not an identifier is the parameter's MemberName renamed instead.
                // If the expression is not an identifier and Parameter is null, nothing is changed
                // or registered.
                if (processParameterUsage.ParameterExpression is IdentifierExpression expression)
                {
                    expression.StringValue = newName;
                    refactoringSession.AddUpdateModelTarget(processParameterUsage.UsageLocation.ModelDefinition);
                }
                else if (processParameterUsage.Parameter != null)
                {
                    processParameterUsage.Parameter.MemberName = newName;
                    refactoringSession.AddUpdateModelTarget(processParameterUsage.UsageLocation.ModelDefinition);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", processParameterUsage);
                throw;
            }
        }

        public void Visit(ServiceProcessParameterUsage serviceProcessParameterUsage)
        {
        }

        public void Visit(ExternalProcessParameterUsage externalProcessParameterUsage)
        {
        }


        #endregion

    }
}
