using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of an if_block rule in the grammar.
    /// </summary>
    public abstract class IfBlockNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the boolean value (the if statement condition) node.
        /// </summary>
        public BooleanValueNode BooleanValueNode { get; set; }
        /// <summary>
        /// Gets or sets the body (an ordered list of statements) in the if block.
        /// </summary>
        public BlockBodyNode BlockBodyNode { get; set; }
        /// <summary>
        /// Gets or sets an optional list of ElseIfBlockNode if present in the definition.
        /// </summary>
        public ElseIfBlocksNode ElseIfBlocksNode { get; set; }
        /// <summary>
        /// Gets or sets an optional Else block node if present in the definition.
        /// </summary>
        public ElseBlockNode ElseBlockNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The children are read by fixed position: condition at index 1 and body at index 3,
            // so index 2 is not read here.
            BooleanValueNode = (BooleanValueNode)AddChild("Boolean Value", treeNode.ChildNodes[1]);
            BlockBodyNode = (BlockBodyNode)AddChild("If Body", treeNode.ChildNodes[3]);
            // Else-if and else children are always added at indexes 4 and 5, so the parse tree
            // must supply those positions even when the definition omits them.
            ElseIfBlocksNode = (ElseIfBlocksNode)AddChild("Else If Collection", treeNode.ChildNodes[4]);
            ElseBlockNode = (ElseBlockNode)AddChild("Else", treeNode.ChildNodes[5]);

            AsString = "If Block";
        }
    }
}
