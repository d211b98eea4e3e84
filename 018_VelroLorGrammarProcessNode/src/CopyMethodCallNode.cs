/*
 * Holds a copy call: the method name from child 1's token text and the qualified name at child 2.
 * Child 0 is not read.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class CopyMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public string MethodName { get; set; }

        public QualifiedNameNode QualifiedNameNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name Node", treeNode.ChildNodes[2]);
        }
    }
}
