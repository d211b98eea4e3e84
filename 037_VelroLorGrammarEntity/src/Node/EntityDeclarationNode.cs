using VelroLor.Grammar.Common.Extensions;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// A top-level entity: name, description comment and body.
    /// </summary>
    public abstract class EntityDeclarationNode : BaseEntityDeclarationNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            EntityDescriptionCommentNode = (EntityDescriptionCommentNode)AddChild("Entity Description Comment", treeNode.ChildNodes[1]);
            EntityDeclarationBodyNode = (EntityDeclarationBodyNode)AddChild("Entity Declaration Body", treeNode.ChildNodes[2]);
            // The Id parameter of generated list queries, for example "Order" gives "orderId".
            EntityDeclarationBodyNode.ExternalNameOfIdProperty = $"{EntityQualifiedNameNode.Name.ToCamelCase()}Id";

            AddChildReferences();

            AsString = EntityQualifiedNameNode.Name;
        }
    }
}
