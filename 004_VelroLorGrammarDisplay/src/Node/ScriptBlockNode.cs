/*
 * AST node for one Script block. Init takes the assignments child and reads Name and Group from
 * it, and any other identifier throws. Subclasses produce the output text by implementing the
 * abstract GenerateStyleSource with a SourceCodeContext.
 */
using System;
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Extensions;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class ScriptBlockNode : AstNodeBase<SourceCodeContext>
    {
        // Abstract properties and methods
        public abstract string GenerateStyleSource(SourceCodeContext sourceCodeContext);

        // Properties
        public string Name { get; set; }
        public string Group { get; set; }
        
        // Nodes
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // The code expects the Script keyword at index 0 and the assignment list directly
            // after it at index 1, with no bracket tokens before it.
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[1]);
            
            // Runs after the child is attached, so the assignments child's list must already be
            // filled.
            PopulateProperties(VariableAssignmentsNode.VariableAssignmentNodes);

            AsString = "Script Block";
        }

        /// <summary>
        /// Store all the VariableAssignment property values in the script block node here
        /// </summary>
        /// <param name="variableAssignments"></param>
        private void PopulateProperties(List<VariableAssignmentNode> variableAssignments)
        {
            // A repeated Name or Group keeps the last value. A block with no assignments leaves
            // both properties null.
            foreach (var variableAssignment in variableAssignments)
            {
                var variableName = variableAssignment.VariableIdentifier;
                var variableValue = variableAssignment.Value;

                if(variableName == "Name")
                {
                    // Quotes are stripped because Value holds the raw literal text, e.g. "main"
                    // with its quote characters.
                    Name = variableValue.RemoveQuotes();
                }
                else if(variableName == "Group")
                {
                    Group = variableValue.RemoveQuotes();
                }
                else
                {
                    // Throwing here ends AST building for the whole file, not just this block.
                    throw new Exception("Unknown script variable type: " + variableName);
                }

            }
        }
    }
}
