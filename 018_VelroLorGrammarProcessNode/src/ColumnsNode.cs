/*
 * Builds the list of column nodes for a column list, one ColumnNode for each child in source
 * order.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ColumnsNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public List<ColumnNode> ColumnNodes { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is created inside Init, so it is null before Init runs, and an empty column
            // list yields an empty list.
            ColumnNodes = new List<ColumnNode>();

            foreach (ParseTreeNode subTreeNode in treeNode.ChildNodes)
            {
                ColumnNodes.Add((ColumnNode)AddChild("Column Node", subTreeNode));
            }

            AsString = "Column List";
        }
    }
}
