/*
 * Turns a uses-statement parse node into an AST node. The statement type is the token text of
 * child 1, and child 2 becomes a qualified-name child whose full name forms the display string.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class UsesStatementNode : AstNodeBase<SourceCodeContext>
    {
        public string UsesStatementType { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            UsesStatementType = treeNode.ChildNodes[1].FindTokenAndGetText();

            QualifiedNameNode = (QualifiedNameNode) AddChild("Qualified Name", treeNode.ChildNodes[2]);
            AsString = string.Format("Uses {0}", QualifiedNameNode.FullyQualifiedName);
        }
    }
}
