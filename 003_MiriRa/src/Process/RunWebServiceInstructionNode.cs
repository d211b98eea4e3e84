#region

using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

#endregion

namespace MiriRa.Process {
    /// <summary>
    ///     The run web service instruction node class.
    /// </summary>
    public class RunWebServiceInstructionNode : InstructionNodeBase, IRunWebServiceInstructionNode {
        /// <summary>
        ///     Gets or sets the input variable assignments.
        /// </summary>
        /// <value>
        ///     The input variable assignments.
        /// </value>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the run as event.
        /// </summary>
        /// <value>
        ///     True if run as event, false if not.
        /// </value>
        public bool RunAsEvent { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the suppress validations.
        /// </summary>
        /// <value>
        ///     True if suppress validations, false if not.
        /// </value>
        public bool SuppressValidations { get; set; }

        /// <summary>
        ///     Gets or sets the result variable.
        /// </summary>
        /// <value>
        ///     The result variable.
        /// </value>
        public IVariableDefinition ResultVariable { get; set; }

        /// <summary>
        ///     Gets or sets the web service process definition.
        /// </summary>
        /// <value>
        ///     The web service process definition.
        /// </value>
        public IWebServiceProcessDefinition ServiceProcessDefinition { get; set; }

        /// <summary>
        ///     Accepts.
        /// </summary>
        /// <param name="visitor"> The visitor. </param>
        public override void Accept(IInstructionNodeVisitor visitor) {
            // Passing this as RunWebServiceInstructionNode selects the web-service Visit overload.
            // RunAsEvent, SuppressValidations and the input assignments are only acted on inside
            // the visitor, and none of them is checked here, including a null dictionary or a null
            // ServiceProcessDefinition.
            try {
                visitor.Visit(this);
            }
            catch (Exception exception) {
                // The exception is logged with the node as the format argument and then rethrown.
                // A visitor failure is therefore never swallowed at this level, even though it is
                // logged once here.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
                throw;
            }
        }
    }
}
