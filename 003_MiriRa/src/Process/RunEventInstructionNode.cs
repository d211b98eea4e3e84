namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.TypeDefinition;
    using System;
    using System.Collections.Generic;
    using MiriRa.Entity;
    using MiriRa.Expression;

    /// <summary>
    /// Instruction node used by a <see cref="IRunEventInstructionNode"/>.
    /// </summary>
    public class RunEventInstructionNode : InstructionNodeBase, IRunEventInstructionNode
    {

        #region Properties

        /// <summary>
        /// Gets or sets the complex converted event variable definition that the event will be stored in
        /// </summary>
        public IVariableDefinition ConvertedEventVariableDefinition { get; set; }

        /// <summary>
        /// Gets or sets the effective date expression.
        /// </summary>
        public IExpression EffectiveDate { get; set; }

        /// <summary>
        /// Gets or sets the event source variable.
        /// </summary>
        /// <value>The event source variable.</value>
        public IExpression EventSourceVariable { get; set; }

        /// <summary>
        /// Gets or sets the input variable assignments.
        /// </summary>
        /// <value>The input variable assignments.</value>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        /// <summary>
        /// Gets or sets the process property.
        /// </summary>
        /// <value>The process property.</value>
        public ProcessEntityDefinitionProperty ProcessProperty { get; set; }

        /// <summary>
        /// Gets or sets the type of the run event.
        /// </summary>
        public RunEventType RunEventType { get; set; }


        /// <summary>
        /// the expression or variable for the user id in the event run
        /// </summary>
        public IExpression UserVariable { get; set; }
        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            // The properties set here are read only by the visitor. This node never checks them,
            // so null or missing assignments only show up as failures inside Visit, which then get
            // logged below.
            try
            {
                // Dispatches to the visitor overload for this node type, which handles how
                // RunEventType changes the run.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The node itself is the format argument, so the log entry names the step that
                // failed.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // A bare throw passes the original exception up the visitor walk with its stack
                // trace intact.
                throw;
            }
        }

        #endregion
    }
}
