/*
 * Records the element type of a generic list declaration. The type is taken from the second child
 * of the parse node, and the first child is not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.View.Node
{
    public abstract class GenericListNode : AstNodeBase<SourceCodeContext>
    {
        public string ListType { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ListType = treeNode.ChildNodes[1].FindTokenAndGetText();

            AsString = "Generic List";
        }
    }
}
