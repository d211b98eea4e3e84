using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Provides a translatable instruction node for <see cref="OutputProcessNode"/> nodes.
    /// </summary>
    public class OutputVariableInstructionNode : InstructionNodeBase, IOutputVariableInstructionNode
    {
        /// <summary>
        /// Gets/sets the classification of the output variable in question.
        /// </summary>
        public ProcessClassificationType ProcessClassification { get; set; }

        /// <summary>
        /// Gets/sets the collection of variable definitions to be included with this instruction.
        /// </summary>
        public IDictionary<string, IVariableDefinition> VariableDefinitionCollection { get; set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="OutputVariableInstructionNode"/> class.
        /// </summary>
        public OutputVariableInstructionNode()
        {
            // Starts with an empty collection so variables can be added without the caller
            // supplying one.
            VariableDefinitionCollection = new Dictionary<string, IVariableDefinition>();
        }

        /// <summary>
        /// When overridden, provides a visitor to this instruction implementation for processing.
        /// </summary>
        /// <param name="visitor">The visitor to be given the generic instruction.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            try
            {
                // Double dispatch: the visitor receives this concrete type so it can export the
                // listed variables.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Adds the specified <paramref name="variableDefinition"/> to the list of variables that
        /// are to be exported when the instruction is executed.
        /// </summary>
        /// <param name="variableDefinition">The variable definition to be exported.</param>
        public void AddVariable(IVariableDefinition variableDefinition)
        {
            try
            {
                // Keys on the member name, so adding two variables with the same member name
                // throws from the dictionary; the failure is logged and rethrown, leaving the
                // first entry in place.
                VariableDefinitionCollection.Add(variableDefinition.MemberName, variableDefinition);
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "adding variable [{0}] to instruction node [{1}]", variableDefinition, this);
                throw;
            }
        }
    }
}
