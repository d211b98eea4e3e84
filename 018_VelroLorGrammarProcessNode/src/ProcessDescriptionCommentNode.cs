/*
 * Builds the AST node for a process description comment, keeping the token text of its second
 * parse child when one is present.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessDescriptionCommentNode : AstNodeBase<SourceCodeContext>
    {
        public string Description;

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // With any child count other than two, Description stays null. Init does not set
            // AsString.
            if (treeNode.ChildNodes.Count == 2)
            {
                Description = treeNode.ChildNodes[1].FindTokenAndGetText();
            }
        }
    }
}
