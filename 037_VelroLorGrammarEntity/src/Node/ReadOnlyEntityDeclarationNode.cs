/*
 * Builds a read-only entity declaration from fixed parse-tree positions: child 1 is the entity's
 * qualified name, child 2 holds the query text and child 3 is the body. Child 0 is not read, and
 * fewer than four children makes the indexing throw.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ReadOnlyEntityDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public ReadOnlyEntityDeclarationBodyNode ReadOnlyEntityDeclarationBodyNode { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public string QueryString { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            QualifiedNameNode = (QualifiedNameNode)AddChild("Fully Qualified Join Entity Name", treeNode.ChildNodes[1]);
            ReadOnlyEntityDeclarationBodyNode = (ReadOnlyEntityDeclarationBodyNode)AddChild("Read Only Entity Declaration Body", treeNode.ChildNodes[3]);

            // The query text is the text of the token found under child 2, stored as it stands.
            QueryString = treeNode.ChildNodes[2].FindTokenAndGetText();

            AsString = "Join Query Entity Declaration";
        }
    }
}
