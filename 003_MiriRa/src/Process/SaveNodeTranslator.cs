/*
 * Translates a save node into a sequence of save instructions, one for each entity expression in
 * list order. Every instruction carries its entity expression and an expression for the node's
 * current-user variable. The first instruction is returned as the entry point, or null when the
 * node has no entities. Failures are logged and rewrapped as an IlTranslationException that
 * carries the node's description.
 */
using System;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Translation;

namespace MiriRa.Process
{
    public class SaveNodeTranslator : ProcessNodeTranslatorBase
    {
        public SaveNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                IInstructionNode startingInstruction = null;

                var saveNode = (SaveNode)sourceNode;
                var translationHelper = new ProcessNodeTranslationHelper<SaveNode>(saveNode, context, processNodePath);

                foreach (var entityExpression in saveNode.EntityExpressions)
                {
                    var saveInstruction = translationHelper.CreateInstruction<ISaveInstructionNode>();
                    saveInstruction.EntityExpression = entityExpression;
                    // The current-user variable is looked up again for each entity, so every
                    // instruction gets its own expression object for it.
                    saveInstruction.CurrentUserExpression = translationHelper.CreateExpressionForVariable(saveNode.CurrentUserVariable);

                    if (startingInstruction == null)
                    {
                        startingInstruction = saveInstruction;
                    }
                    else
                    {
                        // Later instructions go to the first instruction's AppendNextInstruction.
                        // With three entities, the first receives the second and then the third.
                        startingInstruction.AppendNextInstruction(saveInstruction);
                    }
                }

                return startingInstruction;
            }
            catch (Exception exception)
            {
                IProcessDefinition diagramContext = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(exception, "translating node [{0}] on process [{1}]", sourceNode, diagramContext);
                string description = ExceptionLogger.Try(() => sourceNode.Description);
                // Unlike the serializers, this does not rethrow the original exception. The
                // original is kept as the inner exception, and the description is read inside Try
                // so that reading it is kept apart from the original failure.
                throw new IlTranslationException("error translating node", exception) {TranslationErrorDescription = description};
            }
        }
    }
}
