/*
 * Builds the AST node for a delete entities call from a user name at child 2 and an entity name at
 * child 3, and records on ViewProcessDeclarationNode that such a call exists.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DeleteEntitiesMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode UserQualifiedNameNode { get; set; }

        public QualifiedNameNode EntityQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            
            this.UserQualifiedNameNode = (QualifiedNameNode)this.AddChild("User", treeNode.ChildNodes[2]);
            this.EntityQualifiedNameNode = (QualifiedNameNode)this.AddChild("Entity", treeNode.ChildNodes[3]);

            ViewProcessDeclarationNode.ContainsDeleteEntitiesMethodCallNode = true;

            // Only the first delete entities node to be initialized sets the event registration
            // user; later ones leave the stored user unchanged.
            if (ViewProcessDeclarationNode.EventRegistrationUser == null)
            {
                ViewProcessDeclarationNode.EventRegistrationUser = this.UserQualifiedNameNode;
            }

            this.AsString = "Delete Entities";
        }
    }
}
