/*
 * Wraps a validation method call, keeping only the qualified name built from child 2 of the parse
 * node; children 0 and 1 are not read here.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ValidationMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            QualifiedNameNode = (QualifiedNameNode) AddChild("Qualified Name", treeNode.ChildNodes[2]);
            AsString = "Validation Method Call";
        }
    }
}
