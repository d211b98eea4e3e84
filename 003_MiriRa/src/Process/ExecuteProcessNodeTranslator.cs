/*
 * Translates an execute-process diagram node into an execute-process instruction, followed by
 * assignment instructions that store its results. Translate first resolves the model definition,
 * replacing a proxy model with its replacement entity. It then copies the node's settings onto the
 * instruction and rewrites the node's input assignments through AssignReplacementInputVariables.
 * Next it chains one assignment of the whole output to the target variable and one assignment per
 * mapped output variable. Any failure is logged against the owning process definition and rethrown
 * as an IlTranslationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public class ExecuteProcessNodeTranslator : ProcessNodeTranslatorBase
    {
        public ExecuteProcessNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        { }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var executeProcessNode = (ExecuteProcessNode)sourceNode;
                Guard.Null(executeProcessNode.TargetVariable, "The execute process's variable ID cannot be null.");
                Guard.Null(executeProcessNode.ModelDefinition, "The execute process's model definition cannot be null.");
                Guard.Null(executeProcessNode.ProcessProperty, "The execute process's process property cannot be null.");

                IPropertiesProviderModelDefinition modelDefinition = executeProcessNode.ModelDefinition;
                // A proxy model is swapped for the entity that the process property's owner
                // resolves in the current operating context, so the process property below is
                // looked up on the concrete model rather than the proxy.
                if (modelDefinition.ModelType == ModelType.Proxy)
                {
                    modelDefinition = executeProcessNode.ProcessProperty.Owner.FindReplacementEntity(context.OperatingContext);
                }

                var instructionNode = this.InstructionNodeFactory.CreateNode<IExecuteProcessInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                instructionNode.ModelVariableExpression = executeProcessNode.ModelVariableExpression;
                instructionNode.ModelDefinition = modelDefinition;
                
                // Matched by Id with FirstOrDefault, so this stays null when the resolved model
                // has no property with that Id. AssignReplacementInputVariables then leaves the
                // inputs untouched.
                instructionNode.ProcessProperty = modelDefinition
                    .ProcessProperties.FirstOrDefault(property => property.Id == executeProcessNode.ProcessProperty.Id);

                instructionNode.RunProcessType = executeProcessNode.RunProcessType;
                instructionNode.ResultVariable = context.VariableContext.FindVariable(executeProcessNode.TargetVariable);
                instructionNode.InputVariableAssignments = executeProcessNode.InputVariableAssignments;
                instructionNode.SuppressValidations = executeProcessNode.SuppressValidations;

                // This changes the source node's own InputVariableAssignments dictionary, not a
                // separate copy held by the instruction.
                this.AssignReplacementInputVariables(context, instructionNode, executeProcessNode);

                IVariableAssignmentInstructionNode variableAssignment = this.InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                variableAssignment.VariableDefinition = instructionNode.ResultVariable;
                // The result variable receives the instruction's output accessor verbatim, so the
                // first instruction appended after the execute stores the entire process result.
                variableAssignment.VerbatimValue = instructionNode.GetOutputAccessor();
                instructionNode.AppendNextInstruction(variableAssignment);
                this.TryCreateAssignmentDiagnosticInstructions(context, variableAssignment, instructionNode.ResultVariable);

                // Output mappings whose target variable is null are filtered out, so only mapped
                // outputs produce an assignment.
                if (!executeProcessNode.OutputVariableAssignments.IsNullOrEmpty())
                {
                    var outputValueAssignments = executeProcessNode.OutputVariableAssignments
                        .Where(assignment => assignment.Value != null);

                    foreach (var outputAssignment in outputValueAssignments)
                    {
                        var outputVariableId = outputAssignment.Key.VariableId;
                        // For example, target variable result and output Total give the text
                        // result.Outputs.Total. That text is parsed as an expression reading one
                        // output from the result variable stored just above.
                        var targetVariableUsage = executeProcessNode.TargetVariable?.ToString() + ".Outputs." +
                                                  outputVariableId;
                        var expression = context.ParseExpression(targetVariableUsage);

                        IVariableAssignmentInstructionNode childExpression =
                            this.InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode,
                                processNodePath, context.ScopeRegistry);
                        childExpression.VariableDefinition =
                            context.VariableContext.FindVariable(outputAssignment.Value);
                        childExpression.Expression = expression;
                        // Each output assignment is appended to the execute instruction in the
                        // order the mappings are enumerated, after the whole-result assignment.
                        instructionNode.AppendNextInstruction(childExpression);
                        this.TryCreateAssignmentDiagnosticInstructions(context, childExpression, childExpression.VariableDefinition);
                    }
                }

                return instructionNode;
            }
            catch (Exception ex)
            {
                // The process definition and the node description are read through
                // ExceptionLogger.Try while building the error, so the lookup of these details
                // goes through that helper and not directly.
                var description = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, description);
                throw new IlTranslationException("Error translating Run Behavior shape", ex)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };
            }
        }

        /// <summary>
        /// Rewrites the node's inputs against the called process's input/output variables, matched
        /// by MemberName. A matching input is re-keyed with a clone whose DataType is the called
        /// variable's type resolved for the operating context. An input with no match is removed,
        /// so afterwards only inputs the called process declares remain.
        /// </summary>
        private void AssignReplacementInputVariables(TranslationContext context, IExecuteProcessInstructionNode instructionNode, ExecuteProcessNode executeProcessNode)
        {
            if (instructionNode.ProcessProperty == null)
            {
                return;
            }

            IEnumerable<IVariableDefinition> inputOutputVariables = instructionNode.ProcessProperty.ProcessDefinition.RetrieveInputOutputVariables();
            if (inputOutputVariables == null)
            {
                return;
            }

            // Because not all input variables may be removed this must be a copy.
            var inputParameters = executeProcessNode.InputVariableAssignments.ToDictionary(
                entry => entry.Key,
                entry => entry.Value
            );

            // The loop removes and adds keys in the original dictionary, and changing a Dictionary
            // while enumerating it throws, so enumeration runs over the snapshot.
            foreach (var assignment in inputParameters)
            {
                var originalVariable = assignment.Key;
                var replacementVariable = inputOutputVariables.FirstOrDefault(variable => variable.MemberName == originalVariable.MemberName);
                if (replacementVariable != null)
                {
                    executeProcessNode.InputVariableAssignments.Remove(assignment.Key);

                    // Make a copy of the variable so it doesn't overwrite the variable definition from the model.
                    var variableCopy = (IVariableDefinition)originalVariable.Clone();
                    // The type comes from the called process's variable, not from the original
                    // input, and is resolved for the operating context.
                    variableCopy.DataType = replacementVariable.DataType.FindReplacementType(context.OperatingContext);
                    executeProcessNode.InputVariableAssignments.Add(variableCopy, assignment.Value);
                }
                else
                {
                    // An input with no same-named variable in the called process is dropped
                    // entirely.
                    executeProcessNode.InputVariableAssignments.Remove(assignment.Key);
                }
            }
        }
    }
}
