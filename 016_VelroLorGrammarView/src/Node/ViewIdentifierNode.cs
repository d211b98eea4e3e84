/*
 * Reads the identifier text from the first token under parse child 1 and ignores child 0. AsString
 * sets the node's display text.
 */
#region Using directives


using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

#endregion
namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewIdentifierNode : AstNodeBase<SourceCodeContext>
    {
        public string Id { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Id = treeNode.ChildNodes[1].FindTokenAndGetText();
            AsString = "Id";
        }
    }
}
