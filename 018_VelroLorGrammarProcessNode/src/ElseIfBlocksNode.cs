/*
 * Collects all else if branches in source order into ElseIfBlockNodeList, one ElseIfBlockNode per
 * parse child.
 */
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ElseIfBlocksNode : AstNodeBase<SourceCodeContext>
    {
        public List<ElseIfBlockNode> ElseIfBlockNodeList { get; set; }


        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is always created, so code walking the branches sees an empty list, not
            // null, when there is no else if.
            this.ElseIfBlockNodeList = new List<ElseIfBlockNode>();

            foreach (var item in treeNode.ChildNodes)
            {
                this.ElseIfBlockNodeList.Add((ElseIfBlockNode)this.AddChild("Else If", item));
            }

            this.AsString = "Else If Blocks";
        }
    }
}
