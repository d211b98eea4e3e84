/*
 * Turns expression text into an expression tree, given the variables that are in scope and the
 * caller's operating context.
 */
#region

using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Expression
{
    public interface IExpressionParser
    {
        IExpression Parse(string expression, IVariableDefinitionCollection variableDefinitionCollection, IOperatingContext operatingContext);

        /// <summary>
        /// This overload also takes the data type the parsed expression is expected to have.
        /// </summary>
        IExpression Parse(string expression, IVariableDefinitionCollection variableDefinitionCollection, ITypeDefinition expectedDataType, IOperatingContext operatingContext);
    }
}
