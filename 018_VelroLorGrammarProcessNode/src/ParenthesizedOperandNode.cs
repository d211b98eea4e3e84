/*
 * Builds the AST node for a parenthesized operand, wrapping the complex binary operand found at
 * parse child 0.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ParenthesizedOperandNode : AstNodeBase<SourceCodeContext>
    {
        public ComplexBinaryOperandNode ComplexBinaryOperandNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Only child 0 is read. An empty parse node throws ArgumentOutOfRangeException on the
            // index.
            ComplexBinaryOperandNode = (ComplexBinaryOperandNode)AddChild("Complex Binary Operand", treeNode.ChildNodes[0]);
            this.AsString = "Parenthesized Operand";
        }
    }
}
