/*
 * Renames one parameter wherever it is used by writing the new name into each usage and telling
 * the refactoring session which model definition holds the edit. The new name and the session are
 * fixed at construction and shared by every Visit call, so one instance serves one rename across
 * many usages. A variable assignment usage holds nested name and value usages and passes this
 * visitor on to each of them. The other overloads edit an expression or a parameter directly.
 * Every overload logs a failure together with the usage it was visiting and rethrows it unchanged.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Visitor to rename parameter
    /// </summary>
    public class RenameParameterUsageVisitor : IParameterUsageVisitor
    {
        /// <summary>
        /// Text written into every matched expression or parameter; it is stored exactly as passed
        /// to the constructor.
        /// </summary>
        private readonly string _newParameterName;
        /// <summary>
        /// Session told, through AddUpdateModelTarget, about each model definition that holds an
        /// edited usage.
        /// </summary>
        private readonly ModelDefinitionRefactoringSession _refactoringSession;        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newParameterName">The new parameter name</param> 
        public RenameParameterUsageVisitor(string newParameterName,
                                             ModelDefinitionRefactoringSession refactoringSession)
        {
            _newParameterName = newParameterName;
            _refactoringSession = refactoringSession;
        }

        /// <summary>
        /// Visit the specified variable assignment item usage
        /// </summary>        
        /// <param name="variableAssignmentItemUsage">The variable assignment item usage</param>        
        public void Visit([NotNull()] VariableAssignmentItemUsage variableAssignmentItemUsage)
        {
            try
            {
                // Throws before either loop runs, so a null usage is logged by the catch below and
                // then rethrown.
                Guard.NullArgument(variableAssignmentItemUsage, "variableAssignmentItemUsage");

                // Nested usages receive this same visitor, so the name and value parts of an
                // assignment get the same new name and session; an empty list visits nothing.
                foreach (var item in variableAssignmentItemUsage.NameUsages)
                {
                    item.Accept(this);
                }

                // Value usages are visited only after all name usages have been handled.
                foreach(var item in variableAssignmentItemUsage.ValueUsages)
                {
                    item.Accept(this);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure with the usage as context; the plain throw that follows keeps
                // the original stack trace for the caller.
                ExceptionLogger.LogException(ex, "visiting [{0}]", variableAssignmentItemUsage);
                throw;
            }
        }

        /// <summary>
        /// Visit the specified expression parameter usage
        /// </summary>
        /// <param name="expressionParameterUsage">The expression parameter usage</param>
        public void Visit([NotNull()] ExpressionParameterUsage expressionParameterUsage)
        {
            try
            {
                Guard.NullArgument(expressionParameterUsage, "expressionParameterUsage");                                

                // The member expression's text is replaced in place with the new name; no other
                // part of the usage changes.
                expressionParameterUsage.MemberExpression.StringValue = _newParameterName;

                // Registered only after the edit succeeds, so a failure above leaves the session
                // unchanged for this usage.
                _refactoringSession.AddUpdateModelTarget(expressionParameterUsage.UsageLocation.ModelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", expressionParameterUsage);
                throw;
            }            
        }

        /// <summary>
        /// Visit the specified expression service parameter usage
        /// </summary>
        /// <param name="expressionServiceParameterUsage">The expression service parameter usage</param>
        public void Visit(ExpressionServiceParameterUsage expressionServiceParameterUsage)
        {
            try
            {
                Guard.NullArgument(expressionServiceParameterUsage, "expressionServiceParameterUsage");

                // Same edit as for an expression parameter usage, applied to the member expression
                // of a service parameter reference.
                expressionServiceParameterUsage.MemberExpression.StringValue = _newParameterName;

                _refactoringSession.AddUpdateModelTarget(expressionServiceParameterUsage.UsageLocation.ModelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", expressionServiceParameterUsage);
                throw;
            }            
        }

        /// <summary>
        /// Visit the specified expression external process parameter usage
        /// </summary>
        /// <param name="expressionExternalProcessParameterUsage">The expression external process parameter usage</param>
        public void Visit(ExpressionExternalProcessParameterUsage expressionExternalProcessParameterUsage)
        {
            try
            {
                Guard.NullArgument(expressionExternalProcessParameterUsage, "expressionExternalProcessParameterUsage");

                // Same edit again, here for a parameter reference to an external process.
                expressionExternalProcessParameterUsage.MemberExpression.StringValue = _newParameterName;

                _refactoringSession.AddUpdateModelTarget(expressionExternalProcessParameterUsage.UsageLocation.ModelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", expressionExternalProcessParameterUsage);
                throw;
            }            
        }

        /// <summary>
        /// Visit the specified process parameter usage
        /// </summary>
        /// <param name="processParameterUsage">The process parameter usage</param>
        public void Visit([NotNull()]ProcessParameterUsage processParameterUsage)
        {
            try
            {
                Guard.NullArgument(processParameterUsage, "processParameterUsage");

                // The name may sit either in an identifier expression or on a parameter object;
                // the as cast yields null for any other expression type, which lets the second
                // branch be tried.
                var identifierExpression = processParameterUsage.ParameterExpression as IdentifierExpression;

                if (identifierExpression != null)
                {
                    // When an identifier expression is found, only its text is renamed and the
                    // Parameter object is left as it is.
                    identifierExpression.StringValue = _newParameterName;

                    _refactoringSession.AddUpdateModelTarget(processParameterUsage.UsageLocation.ModelDefinition);
                }
                else if (processParameterUsage.Parameter != null)
                {
                    // Fallback when there is no identifier expression: the parameter's MemberName
                    // is renamed instead. If ParameterExpression is some other expression kind and
                    // Parameter is null, nothing is edited and no model target is added.
                    processParameterUsage.Parameter.MemberName = _newParameterName;

                    _refactoringSession.AddUpdateModelTarget(processParameterUsage.UsageLocation.ModelDefinition);
                }
            }
            catch (Exception ex)
            {
                // Logs with the usage as context and rethrows, as every overload here does.
                ExceptionLogger.LogException(ex, "visiting [{0}]", processParameterUsage);
                throw;
            }
        }

        /// <summary>
        /// Visit the specified service process parameter usage
        /// </summary>
        /// <param name="serviceProcessParameterUsage">The service process parameter usage</param>
        public void Visit(ServiceProcessParameterUsage serviceProcessParameterUsage)
        {
            try
            {
                Guard.NullArgument(serviceProcessParameterUsage, "serviceProcessParameterUsage");

                // Same two-way choice as for process parameter usages: the identifier expression
                // first, then the Parameter object.
                var identifierExpression = serviceProcessParameterUsage.ParameterExpression as IdentifierExpression;

                if (identifierExpression != null)
                {
                    identifierExpression.StringValue = _newParameterName;

                    _refactoringSession.AddUpdateModelTarget(serviceProcessParameterUsage.UsageLocation.ModelDefinition);
                }
                else if (serviceProcessParameterUsage.Parameter != null)
                {
                    // Reached only when ParameterExpression is not an IdentifierExpression; a null
                    // Parameter leaves both the usage and the session untouched.
                    serviceProcessParameterUsage.Parameter.MemberName = _newParameterName;

                    _refactoringSession.AddUpdateModelTarget(serviceProcessParameterUsage.UsageLocation.ModelDefinition);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", serviceProcessParameterUsage);
                throw;
            }
        }

        /// <summary>
        /// Visit the specified external process parameter usage
        /// </summary>
        /// <param name="externalProcessParameterUsage">The external process parameter usage</param>
        public void Visit(ExternalProcessParameterUsage externalProcessParameterUsage)
        {
            try
            {
                Guard.NullArgument(externalProcessParameterUsage, "externalProcessParameterUsage");

                // Same choice again, for parameters of an external process.
                var identifierExpression = externalProcessParameterUsage.ParameterExpression as IdentifierExpression;

                if (identifierExpression != null)
                {
                    identifierExpression.StringValue = _newParameterName;

                    _refactoringSession.AddUpdateModelTarget(externalProcessParameterUsage.UsageLocation.ModelDefinition);
                }
                else if (externalProcessParameterUsage.Parameter != null)
                {
                    // MemberName fallback, used only when no identifier expression is present.
                    externalProcessParameterUsage.Parameter.MemberName = _newParameterName;

                    _refactoringSession.AddUpdateModelTarget(externalProcessParameterUsage.UsageLocation.ModelDefinition);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting [{0}]", externalProcessParameterUsage);
                throw;
            }
        }
    }
}
