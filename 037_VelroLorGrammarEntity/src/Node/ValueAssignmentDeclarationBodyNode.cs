/*
 * Collects every child of a value assignment body as a line node, keeping source order. The list
 * is created in the constructor, so a body with no children yields an empty list.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ValueAssignmentDeclarationBodyNode : AstNodeBase<SourceCodeContext>
    {
        public List<ValueAssignmentDeclarationLineNode> ValueAssignmentDeclarationLineNodes { get; set; }

        protected ValueAssignmentDeclarationBodyNode()
        {
            ValueAssignmentDeclarationLineNodes = new List<ValueAssignmentDeclarationLineNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (var childNode in treeNode.ChildNodes)
            {
                // Each child must build a ValueAssignmentDeclarationLineNode, or the cast throws.
                ValueAssignmentDeclarationLineNodes.Add((ValueAssignmentDeclarationLineNode)AddChild("Value Assignment Declaration Line", childNode));
            }

            AsString = "Declaration Line";
        }
    }
}
