/*
 * Data lookup over a complex type source that adds a result limit, paging, a result type and a
 * target variable to the criteria and sorting shared by all lookup nodes.
 */
#region

using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IDataLookupInstructionNode : ILookupInstructionNode
    {
        /// <summary>
        /// The limit and paging values are expressions, so they are evaluated rather than fixed
        /// numbers.
        /// </summary>
        IExpression MaximumResults { get; set; }

        IExpression PageNumber { get; set; }

        IExpression PageSize { get; set; }

        ResultType ResultType { get; set; }

        IComplexTypeDefinition Source { get; set; }

        IVariableDefinition Variable { get; set; }
    }
}
