/*
 * Builds the list of variable assignments inside a dynamic properties block, one per parse child,
 * in source order.
 */
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DynamicPropertiesNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is created even when there are no children, so callers get an empty list
            // rather than null after Init.
            this.VariableAssignmentNodes = new List<VariableAssignmentNode>();

            foreach (ParseTreeNode childNode in treeNode.ChildNodes)
            {
                this.VariableAssignmentNodes.Add((VariableAssignmentNode)this.AddChild("Variable Assignment", childNode));
            }

            this.AsString = "Dynamic Properties";
        }
    }
}
