/*
 * Builds every variable assignment under a parse node and flattens their dependencies into one
 * list, in child order, with duplicates kept. For example, children depending on [A] and [A, B]
 * give [A, A, B].
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class VariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {

        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }
        public List<string> Dependencies { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableAssignmentNodes = new List<VariableAssignmentNode>();
            Dependencies = new List<string>();
            foreach (var childNode in treeNode.ChildNodes)
            {
                // This child's Dependencies is read right after AddChild returns it, so the
                // child's list must already be filled at that point.
                var variableAssignmentNode = (VariableAssignmentNode)AddChild("Variable", childNode);
                VariableAssignmentNodes.Add(variableAssignmentNode);
                Dependencies.AddRange(variableAssignmentNode.Dependencies);
            }
            AsString = "Variable Assignments";
        }
    }
}
