/*
 * Wraps a value assignment body found at child 1 of the parse node; child 0 is not read.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ValueAssignmentDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public ValueAssignmentDeclarationBodyNode ValueAssignmentDeclarationBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ValueAssignmentDeclarationBodyNode = (ValueAssignmentDeclarationBodyNode)AddChild("Value Assignment Declaration Body", treeNode.ChildNodes[1]);

            AsString = "Value Assignments";
        }
    }
}
