/*
 * Assembles a view declaration from children one to four: its qualified name, identifier,
 * annotations and body. Child zero is not read, and the node is labelled with the qualified name's
 * Name.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public ViewAnnotationsNode ViewAnnotationsNode { get; set; }
        public ViewIdentifierNode ViewIdentifierNode { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public ViewBodyNode ViewBodyNode { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            QualifiedNameNode = (QualifiedNameNode)AddChild("View Name", treeNode.ChildNodes[1]);
            ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[2]);
            ViewAnnotationsNode = (ViewAnnotationsNode)AddChild("View Annotations", treeNode.ChildNodes[3]);
            ViewBodyNode = (ViewBodyNode)AddChild("View Body", treeNode.ChildNodes[4]);

            // QualifiedNameNode is assigned first above, because the label reads its Name here.
            AsString = QualifiedNameNode.Name;
        }
    }
}
