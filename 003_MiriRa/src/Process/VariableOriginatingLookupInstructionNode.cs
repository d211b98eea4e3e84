using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Instruction node used by a <see cref="IVariableOriginatingLookupInstruction"/>.
    /// </summary>
    public abstract class VariableOriginatingLookupInstructionNode : LookupInstructionNode
    {

        #region ILookupInstructionNode Members

        /// <summary>
        /// Gets or sets the kind of results to be returned by this instruction.
        /// </summary>
        /// <value>The kind of results to be returned by this instruction.</value>
        public ResultType ResultType { get; set; }

        /// <summary>
        /// Gets or sets the maximum results.
        /// </summary>
        /// <value>The maximum results.</value>
        public IExpression MaximumResults { get; set; }
        #endregion
        #region IVariableOriginatingLookupInstructionNode Members

        /// <summary>
        /// Gets or sets the variable.
        /// </summary>
        /// <value>The variable.</value>
        public IVariableDefinition Variable { get; set; }
        #endregion
    }
}
