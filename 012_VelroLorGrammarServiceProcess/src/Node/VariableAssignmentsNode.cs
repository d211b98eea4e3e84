/*
 * Abstract AST node that turns every child of its parse node into an assignment node, keeping them
 * in order in a list.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node
{
    public abstract class VariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is only created here, so it is null until Init runs and is rebuilt on each
            // call.
            VariableAssignmentNodes = new List<VariableAssignmentNode>();

            foreach (ParseTreeNode childNode in treeNode.ChildNodes)
            {
                // The cast requires each child to build a VariableAssignmentNode; any other node
                // type throws InvalidCastException.
                var variableAssignmentNode = (VariableAssignmentNode)AddChild("Variable Assignment", childNode);
                VariableAssignmentNodes.Add(variableAssignmentNode);
            }

            AsString = "Variable Assignments";
        }
    }
}
