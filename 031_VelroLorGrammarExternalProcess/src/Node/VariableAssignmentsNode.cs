/*
 * Builds the AST node for the assignment list, with one VariableAssignmentNode per parse child in
 * source order. The body node searches this list by name.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class VariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        protected VariableAssignmentsNode()
        {
            // Created in the constructor, so a body with no assignments still yields an empty
            // list.
            VariableAssignmentNodes = new List<VariableAssignmentNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (var childNode in treeNode.ChildNodes)
            {
                // When names repeat, all assignments are kept here, and the body node's lookup
                // takes the first.
                var variableAssignmentNode = (VariableAssignmentNode) AddChild("Variable Assignment", childNode);
                VariableAssignmentNodes.Add(variableAssignmentNode);
            }

            AsString = "Variable Assignments";
        }

        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }
    }
}
