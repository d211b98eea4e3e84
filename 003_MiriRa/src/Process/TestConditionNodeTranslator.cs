/*
 * Translates a TestConditionNode into a chain of instructions. A create instruction for the node's
 * named variable comes first, followed by one test-condition instruction per boolean expression,
 * each appended in enumeration order and tagged with its position. Assignment diagnostics are then
 * attached for the same variable, and the create instruction is returned as the head of the chain.
 * Any failure is logged together with the owning process definition and rethrown as an
 * IlTranslationException that carries the node's description.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// A class that translates a test condition node into an instruction node.
    /// </summary>
    public class TestConditionNodeTranslator : ProcessNodeTranslatorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestConditionNodeTranslator"/> class.
        /// </summary>
        /// <param name="instructionNodeFactory">The instruction node factory.</param>
        public TestConditionNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        { }

        #region Implementation of IlProcessNodeTranslator<TestConditionNode>

        /// <summary>
        /// Translates a source process node and all its required children into an instruction node.
        /// </summary>
        /// <param name="sourceNode">The source node.</param>
        /// <returns>
        /// The instruction node representing the process node.
        /// </returns>
        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context,
                                                   ProcessNodePath processNodePath)
        {
            try
            {
                TestConditionNode testConditionNode = (TestConditionNode)sourceNode;
                // Both guards run before any instruction is created, so bad input produces no
                // partial chain.
                Guard.State(testConditionNode.Name.IsNullOrEmpty(), "The test condition's name cannot be null.");
                Guard.State(testConditionNode.BooleanExpressions.IsNullOrEmpty(), "The test condition's boolean expressions cannot be empty.");
                // This create node is the head of the chain that is returned. Its variable is
                // resolved by the node's Name in the translation variable context, not in the
                // diagram's definitions.
                var setupNode = InstructionNodeFactory.CreateNode<ICreateInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                
                setupNode.VariableDefinition = context.VariableContext.FindVariable(testConditionNode.Name);
                setupNode.TypeDefinition = new TestTypeDefinition();

                // i gives each test instruction a zero-based position. For example, three
                // expressions get Index 0, 1 and 2, following the order of BooleanExpressions.
                var i = 0;

                foreach (var testConditionBooleanExpression in testConditionNode.BooleanExpressions)
                {
                    var instructionNode = InstructionNodeFactory.CreateNode<ITestConditionInstructionNode>(
                        sourceNode, processNodePath, context.ScopeRegistry);

                    // The lookup is repeated for each expression, so every test instruction
                    // targets the same variable as the setup node.
                    instructionNode.Variable = context.VariableContext.FindVariable(testConditionNode.Name);
                    // The expression is built from the translation context's variables and
                    // operating context, whereas the validator builds it from the diagram's
                    // variable definitions.
                    instructionNode.BooleanExpression = testConditionBooleanExpression.ToExpression(context.VariableContext.VariableDefinitions, context.OperatingContext);
                    instructionNode.Index = i;

                    // The tests are attached to the setup node in the same order as the indexes
                    // given above.
                    setupNode.AppendNextInstruction(instructionNode);
                    i++;
                }

                TryCreateAssignmentDiagnosticInstructions(context, setupNode, setupNode.VariableDefinition);

                return setupNode;
                
            }
            catch (Exception e)
            {
                // The process definition is fetched only to identify the process in the log
                // message.
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);

                ExceptionLogger.LogException(
                    e, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);

                // Callers always receive IlTranslationException here, with the original exception
                // kept as its inner exception.
                throw new IlTranslationException("Error translating Test Condition shape", e)
                              {
                                  TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                              };
            }
        }

        #endregion
    }
}
