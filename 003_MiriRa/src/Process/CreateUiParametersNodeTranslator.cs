/*
 * Translates a Set Parameters process node into a create-UI-parameters instruction node. The
 * instruction carries the resolved target variable, the node's effective list type and its
 * parameter assignments. Any failure is logged with the node and its process, then surfaced as an
 * IlTranslationException that holds the node description and wraps the original error.
 */
using System;
using Renravel.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
    public class CreateUiParametersNodeTranslator : ProcessNodeTranslatorBase
    {
        public CreateUiParametersNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var createUiParametersNode = (CreateUiParametersNode)sourceNode;

                var helper = new ProcessNodeTranslationHelper<CreateUiParametersNode>(createUiParametersNode, context, processNodePath);

                var instructionNode = helper.CreateInstruction<ICreateUiParametersInstructionNode>();

                // The variable is looked up in the translation context's variable scope and must
                // be set before the diagnostic step below, which takes it as an argument.
                instructionNode.VariableDefinition = context.VariableContext.FindVariable(createUiParametersNode.TargetVariable);
                instructionNode.UiParametersListTypeDefinition = createUiParametersNode.EffectiveDataType;
                instructionNode.Parameters = createUiParametersNode.Parameters;

                TryCreateAssignmentDiagnosticInstructions(context, instructionNode, instructionNode.VariableDefinition);

                return instructionNode;
            }
            catch (Exception ex)
            {
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);

                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
                // The original exception becomes the inner exception, so its details remain
                // reachable from the translation error.
                var translatorException = new IlTranslationException("Error translating Set Parameters shape", ex);
                translatorException.TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description);
                throw translatorException;
            }
        }
    }
}
