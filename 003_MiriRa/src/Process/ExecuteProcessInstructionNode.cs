#region

using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Process {
    /// <summary>
    ///     The execute process instruction node class.
    /// </summary>
    public class ExecuteProcessInstructionNode : InstructionNodeBase, IExecuteProcessInstructionNode {
        /// <summary>
        ///     Gets or sets type of the run process.
        /// </summary>
        /// <value>
        ///     The type of the run process.
        /// </value>
        public RunProcessType RunProcessType { get; set; }

        /// <summary>
        ///     Gets or sets the input variable assignments.
        /// </summary>
        /// <value>
        ///     The input variable assignments.
        /// </value>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        /// <summary>
        ///     Gets or sets the process property.
        /// </summary>
        /// <value>
        ///     The process property.
        /// </value>
        public ProcessEntityDefinitionProperty ProcessProperty { get; set; }

        /// <summary>
        ///     Gets or sets the result variable.
        /// </summary>
        /// <value>
        ///     The result variable.
        /// </value>
        public IVariableDefinition ResultVariable { get; set; }

        /// <summary>
        ///     Gets or sets the model definition.
        /// </summary>
        /// <value>
        ///     The model definition.
        /// </value>
        public IPropertiesProviderModelDefinition ModelDefinition { get; set; }

        /// <summary>
        ///     Gets or sets the model variable expression.
        /// </summary>
        /// <value>
        ///     The model variable expression.
        /// </value>
        public IExpression ModelVariableExpression { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the suppress validations.
        /// </summary>
        /// <value>
        ///     True if suppress validations, false if not.
        /// </value>
        public bool SuppressValidations { get; set; }

        /// <summary>
        ///     Gets effective name of the process.
        /// </summary>
        /// <returns>
        ///     The effective process name.
        /// </returns>
        public string GetEffectiveProcessName() {
            // The static and data-transfer kinds name the referenced process definition, while
            // every other kind uses the property's own name. A null ProcessProperty, or a null
            // ProcessDefinition for those two kinds, throws here and is logged before being
            // rethrown.
            try {
                return this.RunProcessType == RunProcessType.EntityStatic || this.RunProcessType == RunProcessType.DataTransfer
                    ? this.ProcessProperty.ProcessDefinition.Name
                    : this.ProcessProperty.Name;
            }
            catch (Exception exception) {
                // The node itself is passed as the format argument, so the log shows whatever its
                // ToString produces. The bare throw that follows keeps the original stack trace
                // for the caller.
                ExceptionLogger.LogException(exception,
                    "getting effective process name for instruction node [{0}]",
                    this);
                throw;
            }
        }

        /// <summary>
        ///     Gets output accessor.
        /// </summary>
        /// <returns>
        ///     The output accessor.
        /// </returns>
        public string GetOutputAccessor() {
            try {
                // Each RunProcessType value needs a case below. A new value that is not added
                // falls to the default branch and throws.
                switch (this.RunProcessType) {
                    case RunProcessType.EntityStatic:
                        // This cast only succeeds when ModelDefinition is an entity definition.
                        // Any other provider throws InvalidCastException, which is logged and
                        // rethrown below.
                        return $"{((IEntityDefinition)this.ModelDefinition).NormalizedName()}.{this.ProcessProperty.ProcessDefinition.Name}";
                    case RunProcessType.EntityInstance:
                    // Instance kinds return the bare property name with no model prefix.
                    case RunProcessType.DataTransferInstance:
                        return this.ProcessProperty.Name;
                    // These kinds prefix the property name with the model name, so a model "Order"
                    // and a property "Submit" give "Order.Submit".
                    case RunProcessType.Element:
                    case RunProcessType.View:
                    case RunProcessType.DataTransfer:
                        return $"{this.ModelDefinition.Name}.{this.ProcessProperty.Name}";
                    default:
                        // This is reached only when RunProcessType holds a value no case above
                        // handles, for example an undefined integer cast to the enum.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception,
                    "getting output accessor for instruction node [{0}]",
                    this);
                throw;
            }
        }

        /// <summary>
        ///     Accepts.
        /// </summary>
        /// <param name="visitor"> The visitor. </param>
        public override void Accept(IInstructionNodeVisitor visitor) {
            try {
                // The visitor overload is chosen at compile time from this concrete type, so each
                // node type must have a matching Visit method on IInstructionNodeVisitor.
                visitor.Visit(this);
            }
            catch (Exception exception) {
                // Failures inside the visitor are logged with this node as context and then
                // rethrown unchanged, so callers still see the original exception.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
                throw;
            }
        }
    }
}
