/*
 * Builds the AST node for calling an external process. Child 1 becomes the qualified process name
 * and child 2 an ExecuteExternalProcessBodyNode holding the variable assignments; child 0 is not
 * read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteExternalProcessCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public ExecuteExternalProcessBodyNode ExecuteExternalProcessBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            ExecuteExternalProcessBodyNode = (ExecuteExternalProcessBodyNode)AddChild("Execute External Process Body", treeNode.ChildNodes[2]);

            AsString = "Execute External Process Call";
        }
    }
}
