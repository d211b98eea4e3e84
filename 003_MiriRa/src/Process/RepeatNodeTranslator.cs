/*
 * Turns a RepeatNode into a repeat instruction node for execution. It copies the loop type and
 * sets the loop expression: a while condition is converted to an expression using the context's
 * variable definitions, while a 'for each' loop takes the enumeration source plus the target
 * variable's definition. The loop body is located through RetrieveStartNode and translated
 * separately by the instruction translation service. That translation runs inside a scope chain
 * that puts this node's scope in front of the current parent scope. Any failure is logged and
 * rethrown as an IlTranslationException that carries the node's description.
 */
using System;
using MiriRa.Translation;

namespace MiriRa.Process
{
    using Renravel.Common;
    using Renravel.Common.ServiceLocation;
    using MiriRa.Expression;

    public class RepeatNodeTranslator : ProcessNodeTranslatorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepeatNodeTranslator"/> class. 
        /// </summary>
        /// <param name="instructionNodeFactory">
        /// The instruction node factory.
        /// </param>
        public RepeatNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        /// <summary>
        /// The translate.
        /// </summary>
        /// <param name="sourceNode">
        /// The source node.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="processNodePath">Identifies the path of the process node.</param>
        /// <returns>The translated node.</returns>
        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                // The cast sits inside the try, so a node of the wrong type is also reported as a
                // translation error.
                RepeatNode repeatNode = (RepeatNode)sourceNode;

                IRepeatInstructionNode instructionNode = InstructionNodeFactory.CreateNode<IRepeatInstructionNode>(
                    sourceNode,
                    processNodePath,
                    context.ScopeRegistry);

                instructionNode.LoopType = repeatNode.LoopType;

                // We're dealing with a while loop
                if (repeatNode.LoopType == LoopType.While)
                {
                    // This assumes WhileCondition is set. The validator reports a missing
                    // condition as an error.
                    instructionNode.LoopExpression = repeatNode.WhileCondition.ToExpression(
                        context.VariableContext.VariableDefinitions,
                        context.OperatingContext);
                }
                else
                {
                    instructionNode.LoopExpression = repeatNode.EnumerationSource;

                    // Create enumeration variable definition
                    instructionNode.VariableDefinition = context.VariableContext.FindVariable(repeatNode.TargetVariable);

                    // Builds an optional diagnostic assignment for the loop item. It is placed
                    // ahead of the translated body among the instruction's children.
                    IInstructionNode itemDeclarationDiagnosticInstructionNode = this.CreateAssignmentDiagnosticInstruction(context, instructionNode.VariableDefinition);

                    if (itemDeclarationDiagnosticInstructionNode != null)
                    {
                        instructionNode.AppendChildInstruction(itemDeclarationDiagnosticInstructionNode, processNodePath);
                    }
                }

                INestableNode startNode = repeatNode.RetrieveStartNode();

                // A loop whose container has no unconnected inner node cannot be translated, so
                // translation stops here.
                if (startNode == null)
                {
                    throw new InvalidOperationException("Cannot translate a process a loop with no content. ");
                }

                // Using the repeat node's own scope first lets the body resolve variables declared
                // by the loop before falling back to the enclosing scope.
                ParentScopeChain scope = new ParentScopeChain(context.ScopeRegistry.RetrieveScope(repeatNode, processNodePath), context.ScopeRegistry.ParentScope);

                IInstructionTranslationService instructionTranslationService = ServiceFactory.Current.Create<IInstructionTranslationService>();

                // The body is translated from its start node by the service resolved through
                // ServiceFactory, with the same diagram model, generation flags and operating
                // context as the outer translation.
                IInstructionNode instructionStartNode = instructionTranslationService.Translate(
                    context.DiagramModel,
                    startNode,
                    context.GenerationFlags,
                    scope,
                    context.OperatingContext);

                instructionNode.AppendChildInstruction(instructionStartNode, processNodePath);

                return instructionNode;
            }
            catch (Exception ex)
            {
                IProcessNode processNode = sourceNode;
                // Both the process definition and the description are read through
                // ExceptionLogger.Try, so reading them inside the handler goes through the
                // logger's guard as well.
                IProcessDefinition processDefinition = ExceptionLogger.Try(() => processNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", processNode, processDefinition);
                throw new IlTranslationException("Error translating Repeat shape", ex)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => processNode.Description)
                };
            }
        }
    }
}
