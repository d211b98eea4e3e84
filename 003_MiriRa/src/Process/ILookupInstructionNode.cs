/*
 * Members shared by lookup instructions: criteria, sort order and the variables in scope. The data
 * and list lookup interfaces build on it.
 */
#region

using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// Generic interface for data lookup instructions
    /// </summary>
    public interface ILookupInstructionNode : IInstructionNode
    {
        IEnumerable<BooleanExpression> CriteriaExpressions { get; set; }

        bool IsSortCriteriaDynamic { get; set; }

        IEnumerable<SortCriteria> SortCriteriaCollection { get; set; }

        IVariableDefinitionCollection VariableDefinitions { get; set; }

        /// <summary>
        /// Produces expressions from the criteria for a given operating context.
        /// CriteriaExpressions holds BooleanExpression items, while this method returns plain
        /// IExpression.
        /// </summary>
        IEnumerable<IExpression> BuildCriteriaExpressions(IOperatingContext operatingContext);
    }
}
