/*
 * Reads a sort column and a sort direction as token text from the first two children and joins
 * them with a space into the label. For example, "Name" and "Dir" give "Name Dir".
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class SortAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public string SortColumnName { get; set; }
        public string SortDirection { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Token is read directly, so both children must be terminals.
            SortColumnName = treeNode.ChildNodes[0].Token.Text;
            SortDirection = treeNode.ChildNodes[1].Token.Text;
            AsString = string.Format("{0} {1}", SortColumnName, SortDirection);
        }
    }
}
