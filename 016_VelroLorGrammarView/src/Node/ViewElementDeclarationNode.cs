/*
 * Reads a view element declaration whose shape is chosen by its child count. Five children give a
 * plain element, six add a view type, and seven add a view type and an identifier. Every shape
 * fills the same properties from shifted positions. The declaration then passes its derived flag
 * down to the body and marks itself an element pack when the view type is named ElementPack.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewElementDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public QualifiedNameNode ViewTypeQualifiedNameNode { get; set; }
        /// <summary>
        /// Set only in the seven-child shape, so it stays null otherwise.
        /// </summary>
        public ViewIdentifierNode ViewIdentifierNode { get; set; }
        public ViewAnnotationsNode ViewAnnotationsNode { get; set; }
        public ViewElementBodyNode ViewElementBodyNode { get; set; }

        public bool IsDerived { get; set; }

        public bool IsElementPack { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // For example, with six children, index 1 is the name, 2 the view type, 3 the
            // annotations and 4 the body. Index 0 and the last child are not read in any shape.
            if (treeNode.ChildNodes.Count == 5)
            {
                QualifiedNameNode = (QualifiedNameNode)AddChild("View Name", treeNode.ChildNodes[1]);
                ViewAnnotationsNode = (ViewAnnotationsNode)AddChild("View Annotations", treeNode.ChildNodes[2]);
                ViewElementBodyNode = (ViewElementBodyNode)AddChild("View Element Body", treeNode.ChildNodes[3]);
                IsDerived = false;
            }
            else if (treeNode.ChildNodes.Count == 6)
            {
                QualifiedNameNode = (QualifiedNameNode)AddChild("View Name", treeNode.ChildNodes[1]);
                ViewTypeQualifiedNameNode = (QualifiedNameNode)AddChild("View Type", treeNode.ChildNodes[2]);
                ViewAnnotationsNode = (ViewAnnotationsNode)AddChild("View Annotations", treeNode.ChildNodes[3]);
                ViewElementBodyNode = (ViewElementBodyNode)AddChild("View Element Body", treeNode.ChildNodes[4]);
                IsDerived = true;
            }
            else if (treeNode.ChildNodes.Count == 7)
            {
                QualifiedNameNode = (QualifiedNameNode)AddChild("View Name", treeNode.ChildNodes[1]);
                ViewTypeQualifiedNameNode = (QualifiedNameNode)AddChild("View Type", treeNode.ChildNodes[2]);
                ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[3]);
                ViewAnnotationsNode = (ViewAnnotationsNode)AddChild("View Annotations", treeNode.ChildNodes[4]);
                ViewElementBodyNode = (ViewElementBodyNode)AddChild("View Element Body", treeNode.ChildNodes[5]);
                IsDerived = true;
            }

            // Only counts of 5, 6 and 7 are handled. Any other count leaves ViewElementBodyNode
            // null, and this line then throws NullReferenceException.
            ViewElementBodyNode.IsDerived = IsDerived;
            // Only a derived element can be an element pack, since the five-child shape leaves
            // ViewTypeQualifiedNameNode null. The name comparison is exact and case-sensitive.
            IsElementPack = ViewTypeQualifiedNameNode != null && ViewTypeQualifiedNameNode.Name == "ElementPack";
            AsString = QualifiedNameNode.Name;
        }
    }
}
