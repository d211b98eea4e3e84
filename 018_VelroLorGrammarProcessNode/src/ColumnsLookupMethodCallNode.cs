/*
 * Wraps a lookup call that takes a column list and attaches the ColumnsNode found at child 1.
 * Child 0 is not read.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ColumnsLookupMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public ColumnsNode ColumnsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ColumnsNode = (ColumnsNode)AddChild("Column List", treeNode.ChildNodes[1]);
            AsString = "Column List Lookup Method Call";
        }
    }
}
