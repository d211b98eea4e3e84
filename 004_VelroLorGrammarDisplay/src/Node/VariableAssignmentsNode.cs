/*
 * Collects the assignments of a body or block into VariableAssignmentNodes in source order. The
 * list is made in the constructor, so a section without assignments yields an empty list. The
 * parent nodes read that list right after this Init to fill their properties.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class VariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }

        protected VariableAssignmentsNode()
        {
            VariableAssignmentNodes = new List<VariableAssignmentNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Every child is cast to VariableAssignmentNode, since the star rule yields only
            // VariableAssignment children.
            foreach (var parseTreeNode in treeNode.ChildNodes)
            {
                var variableAssignmentNode = (VariableAssignmentNode)AddChild("Variable Assignment", parseTreeNode);
                VariableAssignmentNodes.Add(variableAssignmentNode);
            }
            AsString = "Variable Assignments";
        }
    }
}
