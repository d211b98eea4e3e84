/*
 * Turns an expression tree into IL Pipeline text by running a freshly configured
 * ExpressionILTranslatorVisitor over it. The three public methods differ only in how they set up
 * the visitor: plain expressions, lookup criteria tied to a lookup component expression, and
 * complex lookup criteria tied to a root expression. Each call walks the tree with Accept, then
 * reads the result back with RetrieveGeneratedIl. Any failure is logged and rethrown.
 */
namespace MiriRa.Translation
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using MiriRa.BoundedContext;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.VariableDefinition;

    /// <summary>
    /// Translates expressions and lookup criteria for the IL Pipeline implementation
    /// </summary>
    public class ExpressionIlTranslator : IExpressionIlTranslator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TranslateExpression(IExpression expression, Func<string, string> identifierDecorator, IVariableDefinitionCollection variableContext, IOperatingContext operatingContext, ProcessClassificationType processClassificationType)
        {
            try
            {
                // A new visitor per call keeps settings and generated text from carrying over
                // between translations, and the identifier decorator is handed to it as
                // IdentifierQualifier.
                var visitor = new ExpressionILTranslatorVisitor
                {
                    IdentifierQualifier = identifierDecorator,
                    VariableContext = variableContext,
                    OperatingContext = operatingContext,
                    ProcessClassificationType = processClassificationType
                };

                // The tree is walked first, and the same expression object is then passed to
                // RetrieveGeneratedIl to read back the text built for it.
                expression.Accept(visitor);

                return visitor.RetrieveGeneratedIl(expression);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "translating expression [{0}]", expression);
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers still see the failure after it has been logged.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TranslateLookupCriteria(IExpression expression, Func<string, string> identifierDecorator, IVariableDefinitionCollection variableContext, IOperatingContext operatingContext, ProcessClassificationType processClassificationType, IExpression lookupComponentExpression)
        {
            try
            {
                // Same setup as TranslateExpression, plus IsLookupCriteria and the lookup
                // component expression, while ComplexLookupRootExpression is left unset.
                var visitor = new ExpressionILTranslatorVisitor
                {
                    IdentifierQualifier = identifierDecorator,
                    VariableContext = variableContext,
                    IsLookupCriteria = true,
                    LookupComponentExpression = lookupComponentExpression,
                    OperatingContext = operatingContext,
                    ProcessClassificationType = processClassificationType
                };

                expression.Accept(visitor);

                return visitor.RetrieveGeneratedIl(expression);
            }
            catch (Exception ex)
            {
                // The log line also records the lookup component expression used for this call.
                ExceptionLogger.LogException(ex, "translating expression [{0}] [isLookupCriteria: [{1}]]", expression, lookupComponentExpression);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TranslateComplexLookupCriteria(IExpression expression, Func<string, string> identifierDecorator, IVariableDefinitionCollection variableContext, IOperatingContext operatingContext, ProcessClassificationType processClassificationType, IExpression complexLookupRootExpression)
        {
            try
            {
                // Lookup criteria mode again, but keyed by the complex lookup root expression
                // instead of a lookup component expression.
                var visitor = new ExpressionILTranslatorVisitor
                {
                    IdentifierQualifier = identifierDecorator,
                    VariableContext = variableContext,
                    IsLookupCriteria = true,
                    ComplexLookupRootExpression = complexLookupRootExpression,
                    OperatingContext = operatingContext,
                    ProcessClassificationType = processClassificationType
                };

                expression.Accept(visitor);

                return visitor.RetrieveGeneratedIl(expression);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "translating complex lookup criteria [{0}]]", expression);
                throw;
            }
        }
    }
}
