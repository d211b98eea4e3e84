/*
 * Extends the lookup instruction with the parts of an option list: a source type or a source list
 * expression, the expressions and properties used for display and for value, and variables for the
 * option source, the loop item, the current option and the selected result.
 */
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public interface ISelectOptionsInstructionNode : ILookupInstructionNode
    {
        #region Properties

        IVariableDefinition CurrentOptionVariable { get; set; }

        IExpression DisplayProperty { get; set; }

        bool IsListSource { get; set; }

        IVariableDefinition OptionLoopVariable { get; set; }

        IVariableDefinition OptionSourceVariable { get; set; }

        /// <summary>
        ///     This variable stores the result in the select node.
        /// </summary>
        IVariableDefinition SelectFieldVariable { get; set; }

        IComplexTypeDefinition Source { get; set; }

        IExpression SourceList { get; set; }

        EntityDefinitionProperty ValueProperty { get; set; }

        #endregion
    }
}
