/*
 * Turns a uses statement into a node that holds the statement type from the second child and a
 * qualified-name child node from the third. The node is labelled with that name.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class UsesStatementNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public string UsesStatementType { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            UsesStatementType = treeNode.ChildNodes[1].FindTokenAndGetText();

            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);
            // QualifiedNameNode must be assigned before this line, because the label reads its
            // FullyQualifiedName.
            AsString = string.Format("Uses {0}", QualifiedNameNode.FullyQualifiedName);
        }


    }
}
