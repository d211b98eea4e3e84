/*
 * Walks an expression tree and collects, in the Dependencies set, the entity definitions that the
 * tree refers to. Composite nodes (binary, unary, parenthesized, timespan and function call) only
 * pass the visitor on to their children. Enumeration and member-access nodes are the ones that add
 * entities. Identifiers, literals and system enumerations add nothing. Every visit that has a try
 * block logs the exception and rethrows it, so one failure deep in the tree is logged again at
 * each enclosing level. The set keeps growing across repeated Accept calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Expression
{
    public class ExpressionEntityDependencyVisitor : IExpressionVisitor
    {
        /// <summary>
        /// A set, so an entity referenced several times in one tree is stored once.
        /// </summary>
        private readonly HashSet<IEntityDefinition> dependencies;
        private readonly IOperatingContext operatingContext;

        /// <summary>
        /// Returns the live set rather than a copy, so callers see entities added by later visits.
        /// </summary>
        public HashSet<IEntityDefinition> Dependencies { get { return dependencies; } }

        public ExpressionEntityDependencyVisitor(IOperatingContext operatingContext)
        {
            this.operatingContext = operatingContext;
            dependencies = new HashSet<IEntityDefinition>();
        }

        public void Visit(IBinaryOperatorExpression expression)
        {
            try
            {
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting binary operator expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IEnumerationExpression expression)
        {
            try
            {
                // Looks up the enum types available in this operating context and takes the first
                // whose FriendlyName matches the expression's name. No match gives null, and
                // nothing is added.
                var type = TypeDefinitionService.Current.RetrieveEnumTypes(this.operatingContext).FirstOrDefault(t => t.FriendlyName == expression.EnumerationName);
                if (type != null && type.IsEntity())
                {
                    // The cast assumes IsEntity() means ModelDefinition implements
                    // IEntityDefinition; otherwise it throws InvalidCastException, which is logged
                    // and rethrown.
                    Dependencies.Add((IEntityDefinition)type.ModelDefinition);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting enumeration expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IFunctionCallExpression expression)
        {
            try
            {
                // A null expression or a null argument list is skipped quietly. A null element
                // inside the list would still throw.
                if (expression != null && expression.Arguments != null)
                {
                    foreach (var arg in expression.Arguments)
                    {
                        arg.Accept(this);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting function call expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IIdentifierExpression expression) { }

        public void Visit(ILiteralExpression expression) { }

        public void Visit(IParenthesizedExpression expression)
        {
            try
            {
                expression.ChildExpression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting parenthesized expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IUnaryOperatorExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting unary operator expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ITimespanExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting timespan expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // Owners with no data type or with a built-in type add nothing. Only user-defined
                // types are checked for being entities.
                if (expression.Owner != null && expression.Owner.DataType != null && !expression.Owner.DataType.IsBuiltIn())
                {
                    var type = expression.Owner.DataType.InnerTypeDefinition;
                    if (type.IsEntity())
                    {
                        Dependencies.Add((IEntityDefinition)type.ModelDefinition);
                    }
                }
                // Only the member is visited further; the owner expression itself is not
                // traversed.
                expression.Member.Accept(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting member access expression [{0}]", expression);
                throw;
            }
        }

        public void Visit(ISystemEnumerationExpression expression) { }
    }
}
