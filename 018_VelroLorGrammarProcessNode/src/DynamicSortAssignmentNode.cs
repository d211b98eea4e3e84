/*
 * Builds one dynamic sort entry from two qualified names: the sort column at child 0 and the sort
 * direction at child 1.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DynamicSortAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode SortColumnQualifiedNameNode { get; set; }

        public QualifiedNameNode SortDirectionQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.SortColumnQualifiedNameNode = (QualifiedNameNode)this.AddChild("Qualified Name", treeNode.ChildNodes[0]);
            // Both children share the role label Qualified Name, so only the property they land in
            // tells column and direction apart.
            this.SortDirectionQualifiedNameNode = (QualifiedNameNode)this.AddChild("Qualified Name", treeNode.ChildNodes[1]);

            this.AsString = "Dynamic Sort Assignments";
        }
    }
}
