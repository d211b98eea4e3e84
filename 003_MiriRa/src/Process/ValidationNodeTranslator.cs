using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System;
using System.Linq;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents the <see cref="ProcessNodeTranslatorBase"/> for an <see cref="ValidationNode"/>.
    /// </summary>
    public class ValidationNodeTranslator : ProcessNodeTranslatorBase
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="ValidationNodeTranslator"/> class.
        /// </summary>
        /// <param name="instructionNodeFactory">The <see cref="InstructionNodeFactory"/> the instance will consume to create new instances of translated <see cref="IInstructionNode"/> instances.</param>
        public ValidationNodeTranslator(IInstructionNodeFactory instructionNodeFactory) : base(instructionNodeFactory)
        {
        }

        #endregion

        /// <summary>
        /// Called when the source <see cref="IProcessNode"/> is to be translated.
        /// </summary>
        /// <param name="sourceNode">The source <see cref="IProcessNode"/> that is to be translated.</param>
        /// <param name="context">The <see cref="TranslationContext"/> being performed.</param>
        /// <param name="processNodePath">The process node path.</param>
        /// <returns>The first <see cref="IInstructionNode"/> of the chain representing the translated node.</returns>
        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var validationNode = (ValidationNode)sourceNode;
                IInstructionNode instructionNode = null;

                // The instructions form a chain in list order, and the head is returned. No
                // validations leaves the result null. Validations itself must not be null here.
                foreach (var validation in validationNode.Validations)
                {
                    var validationInstructionNode = InstructionNodeFactory.CreateNode<IValidationInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);

                    validationInstructionNode.Name = validation.Name;
                    validationInstructionNode.ErrorMessage = validation.ErrorMessage;
                    validationInstructionNode.ErrorFix = validation.ErrorFix;
                    validationInstructionNode.ValidationType = validation.ValidationType;
                    validationInstructionNode.ValidationSeverity = validation.ValidationSeverity;
                    validationInstructionNode.Suppress = validation.Suppress;
                    validationInstructionNode.IsOverridable = validation.IsOverridable;
                    validationInstructionNode.AutoOverride = validation.AutoOverride;

                    // Select is lazy, so each condition is converted only when
                    // ConditionExpressions is enumerated, using the context captured at that
                    // point.
                    validationInstructionNode.ConditionExpressions = validation.Conditions.Select(condition => condition.ToExpression(context.VariableContext.VariableDefinitions, context.OperatingContext));
                    if (instructionNode == null)
                        instructionNode = validationInstructionNode;
                    else
                    {
                        // Each new instruction is appended to the head. The chain is assumed to
                        // append at its tail so that order is kept.
                        instructionNode.AppendNextInstruction(validationInstructionNode);
                    }

                    // Each validation gets a local variable, named after it, of the validation
                    // check type. The assignment diagnostics for the instruction are built against
                    // that variable.
                    var variableDefinition = new VariableDefinition.VariableDefinition(validation.Name, new ValidationCheckTypeDefinition(), VariableType.Local, VariableClassificationType.None, null);

                    TryCreateAssignmentDiagnosticInstructions(context, validationInstructionNode, variableDefinition);
                }

                return instructionNode;
            }
            catch (Exception ex)
            {
                var process = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);

                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, process);
                // The failure is wrapped so translation callers get an IlTranslationException
                // carrying the node's description.
                throw new IlTranslationException("Error translating Validation shape", ex) { TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description) };
            }
        }
    }
}
