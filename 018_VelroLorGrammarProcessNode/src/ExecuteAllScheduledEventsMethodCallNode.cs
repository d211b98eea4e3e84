/*
 * Builds the AST node for executing all scheduled events by turning parse-tree children 2 and 3
 * into qualified-name nodes for the entity and the user; children 0 and 1 are not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteAllScheduledEventsMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode EntityQualifiedNameNode { get; set; }
        public QualifiedNameNode UserQualifiedNameNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            EntityQualifiedNameNode = (QualifiedNameNode)AddChild("Entity Qualified Name", treeNode.ChildNodes[2]);
            UserQualifiedNameNameNode = (QualifiedNameNode)AddChild("User Variable", treeNode.ChildNodes[3]);

            // AsString is a fixed label and does not come from either name.
            AsString = "Execute All Scheduled Events";
        }
    }
}
