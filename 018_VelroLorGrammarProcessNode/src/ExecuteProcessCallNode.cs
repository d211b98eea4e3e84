/*
 * Builds the AST node for a process call from child 1, which is the qualified process name, and
 * child 2, which is the execute-process body.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteProcessCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public ExecuteProcessBodyNode ExecuteProcessBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            ExecuteProcessBodyNode = (ExecuteProcessBodyNode)AddChild("Execute Process Body", treeNode.ChildNodes[2]);

            // Must come after the AddChild above, because the display label is taken from the
            // qualified name node's full name.
            AsString = QualifiedNameNode.FullyQualifiedName;
        }
    }
}
