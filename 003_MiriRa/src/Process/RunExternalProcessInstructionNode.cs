namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.ExternalService;
    using MiriRa.TypeDefinition;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Instruction node used by a <see cref="IRunExternalProcessInstruction"/>.
    /// </summary>
    public class RunExternalProcessInstructionNode : InstructionNodeBase, IRunExternalProcessInstructionNode
    {

        #region Properties

        /// <summary>
        /// Gets or sets the input variable assignments.
        /// </summary>
        /// <value>The input variable assignments.</value>        
        public Dictionary<IVariableDefinition, Expression.IExpression> InputVariableAssignments { get; set; }
        
        /// <summary>
        /// Gets or sets the result variable.
        /// </summary>
        /// <value>The result variable.</value>
        public IVariableDefinition ResultVariable { get; set; }

        /// <summary>
        /// Gets or sets the external process being run.
        /// </summary>        
        /// <value>The external process being run.</value>
        public IExternalProcessDefinition ExternalProcessDefinition { get; set; }

        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            // The node only holds data. Running the external process and filling ResultVariable
            // happen in the visitor, not here.
            try
            {
                // Dispatches to the visitor overload for this node type.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The node goes into the log message so the failing external process step can be
                // identified.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // The failure still reaches the caller after it is logged. This method never
                // suppresses it.
                throw;
            }
        }

        #endregion
    }
}
