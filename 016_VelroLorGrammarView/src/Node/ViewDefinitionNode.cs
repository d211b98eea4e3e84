/*
 * Chooses between two kinds of definition from the first child's term: a view declaration or a
 * view element declaration. Only the matching property is set.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public ViewDeclarationNode ViewDeclarationNode { get; set; }
        public ViewElementDeclarationNode ViewElementDeclarationNode { get; set; }
        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // At most one of the two properties is set. For any other term both stay null and only
            // the label is set, so callers must check which one is present.
            switch (treeNode.ChildNodes[0].Term.Name)
            {
                case "view_declaration":
                    ViewDeclarationNode = (ViewDeclarationNode)AddChild("View", treeNode.ChildNodes[0]);
                    break;
                case "view_element_declaration":
                    ViewElementDeclarationNode = (ViewElementDeclarationNode)AddChild("View Element", treeNode.ChildNodes[0]);
                    break;
            }
            AsString = "View Definition";
        }
    }
}
