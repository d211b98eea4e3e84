/*
 * Holds one column reference: a qualified column name and, when present, a second token naming a
 * nullable column.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ColumnNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public QualifiedNameNode ColumnName { get; set; }

        public string NullableColumnName { get; set; }
        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ColumnName = (QualifiedNameNode)AddChild("Column Name", treeNode.ChildNodes[0]);

            // The second child is optional. With exactly two children its first token's text is
            // kept; otherwise NullableColumnName stays null.
            if (treeNode.ChildNodes.Count == 2)
            {
                NullableColumnName = treeNode.ChildNodes[1].FindTokenAndGetText();
            }

            AsString = "Column";
        }
    }
}
