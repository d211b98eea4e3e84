/*
 * Wraps a single redo process declaration taken from the first child.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RedoProcessDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public RedoProcessDeclarationNode RedoProcessDeclarationNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // For an empty parse node even base.Init is skipped, so the node gets no base setup,
            // no declaration and no display text.
            if (treeNode.ChildNodes.Count > 0)
            {
                base.Init(context, treeNode);
                RedoProcessDeclarationNode = AddChild("Process Declaration", treeNode.ChildNodes[0]) as RedoProcessDeclarationNode;
                AsString = "Redo Process Definition";
            }
        }
    }
}
