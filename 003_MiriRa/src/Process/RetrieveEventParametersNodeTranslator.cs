/*
 * Turns a node that reads parameters from a UI event into interpreter instructions. Translate
 * first builds an assignment that converts the node's event variable into an event registration
 * held in a new dynamic variable. If the node has parameter mappings, it then appends a retrieve
 * instruction carrying that converted variable and the resolved variable mappings, plus diagnostic
 * instructions per mapped variable. Any failure is logged and rethrown as IlTranslationException.
 */
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MiriRa.Process
{
    public class RetrieveEventParametersNodeTranslator : ProcessNodeTranslatorBase
    {
        public RetrieveEventParametersNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory) { }

        public override IInstructionNode Translate(IProcessNode sourceNode, MiriRa.Translation.TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var retrieveEventParametersNode = (RetrieveEventParametersNode)sourceNode;

                // Both checks run before the helper or any instruction exists; the conversion
                // expression built below embeds the event variable as text.
                Guard.State(retrieveEventParametersNode.UiEventVariable, c => c == null || c.DataType == null, "The nodes UI Event cannot be null.");
                Guard.State(retrieveEventParametersNode.ProcessProperty == null, "The node's event process property cannot be null.");

                var translationHelper = new ProcessNodeTranslationHelper<RetrieveEventParametersNode>(retrieveEventParametersNode, context, processNodePath);

                // The conversion must come first, because the retrieve instruction below is
                // appended to this assignment and takes its VariableDefinition as the converted
                // event.
                var variableAssignmentInstructionNode = CreateConvertedInstructionNode(translationHelper, retrieveEventParametersNode, context);

                var parameters = retrieveEventParametersNode.RetrieveParameterMappings();

                if (parameters.IsNotEmpty())
                {
                    var parameterMappings = new Dictionary<IVariableDefinition, IVariableDefinition>();

                    foreach (var pair in parameters)
                    {
                        // Mapping keys are expressions resolved to variables in the translation
                        // context; a key that resolves to nothing is dropped without an error. Two
                        // keys resolving to the same variable make Dictionary.Add throw, which the
                        // catch turns into an IlTranslationException.
                        var variable = context.VariableContext.FindVariable(pair.Key);

                        if (variable != null)
                        {                            
                            parameterMappings.Add(variable, pair.Value);
                        }
                    }

                    // Appended even when every key was dropped above, leaving VariableMappings
                    // empty; with no mappings on the node at all, only the assignment is produced.
                    var instructionNode = translationHelper.AppendNewInstruction<IRetrieveEventParametersInstructionNode>(variableAssignmentInstructionNode);
                    instructionNode.ConvertedEventVariableDefinition = variableAssignmentInstructionNode.VariableDefinition;
                    instructionNode.VariableMappings = parameterMappings;
                    instructionNode.IntermediateVariableNameSuffix = translationHelper.GenerateDynamicVariableNameSuffix();

                    foreach (var keyValuePair in parameterMappings)
                    {
                        TryCreateAssignmentDiagnosticInstructions(context, instructionNode, keyValuePair.Key);
                    }
                }

                // The caller receives the first instruction this node creates, whether or not a
                // retrieve instruction follows it.
                return variableAssignmentInstructionNode;
            }
            catch (Exception ex)
            {
                IProcessDefinition processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
                // The original exception is kept as the inner exception, and the node's
                // description is attached for error reporting.
                throw new IlTranslationException("Error translating Get Inputs shape", ex) { TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description) };
            }
        }

        /// <summary>
        /// Parses the expression text against the context's variable definitions. For an event
        /// variable that prints as clickEvent the text is "Event.ConvertToEventRegistration(
        /// clickEvent )", so the variable's string form must parse back.
        /// </summary>
        private IVariableAssignmentInstructionNode CreateConvertedInstructionNode(ProcessNodeTranslationHelper<RetrieveEventParametersNode> nodeTranslationHelper, 
            RetrieveEventParametersNode processNode, MiriRa.Translation.TranslationContext context)
        {
            var variableDefinition = nodeTranslationHelper.CreateDynamicVariable("ConvertedEventRegistration", new EventRegistrationTypeDefinition());
            var variableDefinitions = nodeTranslationHelper.Context.VariableContext.VariableDefinitions;
            var expressionText = $"Event.ConvertToEventRegistration( {processNode.UiEventVariable} )";

            var expression = ExpressionParser.Current.Parse(expressionText, variableDefinitions, context.OperatingContext);

            var result = nodeTranslationHelper.CreateInstruction<IVariableAssignmentInstructionNode>();
                result.Expression = expression;
                result.VariableDefinition = variableDefinition;

            return result;
        }
    }
}
