/*
 * Declares three translations of an expression to a string. All three share an identifier
 * decorator function, a variable context, an operating context and a process classification. The
 * lookup and complex lookup variants each add one more expression.
 */
using System;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.VariableDefinition;

namespace MiriRa.Translation
{
    public interface IExpressionIlTranslator
    {
        /// <summary>
        /// The extra expression is named complexLookupRootExpression here and
        /// lookupComponentExpression in the plain lookup variant.
        /// </summary>
        string TranslateComplexLookupCriteria(IExpression expression, Func<string, string> identifierDecorator, IVariableDefinitionCollection variableContext, IOperatingContext operatingContext, ProcessClassificationType processClassificationType, IExpression complexLookupRootExpression);

        string TranslateExpression(IExpression expression, Func<string, string> identifierDecorator, IVariableDefinitionCollection variableContext, IOperatingContext operatingContext, ProcessClassificationType processClassificationType);
        string TranslateLookupCriteria(IExpression expression, Func<string, string> identifierDecorator, IVariableDefinitionCollection variableContext, IOperatingContext operatingContext, ProcessClassificationType processClassificationType, IExpression lookupComponentExpression);
    }
}
