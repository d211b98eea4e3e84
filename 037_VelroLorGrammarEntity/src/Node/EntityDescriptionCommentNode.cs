using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// The optional "// EntityDescription:" line; Description stays null when it is left out.
    /// </summary>
    public abstract class EntityDescriptionCommentNode : AstNodeBase<SourceCodeContext>
    {
        public string Description { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Child 0 is the description keyword, child 1 the free text after it.
            if (treeNode.ChildNodes.Count > 1)
            {
                Description = treeNode.ChildNodes[1].FindTokenAndGetText().Trim();
            }
            AsString = "Entity Description Comment";
        }
    }
}
