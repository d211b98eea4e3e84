/*
 * Builds the AST node for a process body: the uses statements from parse child 0, followed by the
 * statement block from child 1.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessBodyNode : AstNodeBase<SourceCodeContext>
    {
        public BlockBodyNode BlockBodyNode { get; set; }

        public UsesStatementsNode UsesStatementsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Both children are required and must come in this order. A missing child throws on
            // the index, and a swapped pair fails the cast.
            this.UsesStatementsNode = (UsesStatementsNode)AddChild("Complex Binary Operand", treeNode.ChildNodes[0]);

            this.BlockBodyNode = (BlockBodyNode)AddChild("Complex Binary Operand", treeNode.ChildNodes[1]);

            this.AsString = "Process Body";
        }
    }
}
