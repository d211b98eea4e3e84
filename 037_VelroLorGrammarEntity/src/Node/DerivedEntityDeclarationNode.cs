/*
 * Abstract node for a derived entity declaration. It has no variable-name child, so the
 * description comment is at child 1 and the body at child 2.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class DerivedEntityDeclarationNode : BaseEntityDeclarationNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // add entity description comment node
            EntityDescriptionCommentNode = (EntityDescriptionCommentNode)AddChild("Entity Description Comment", treeNode.ChildNodes[1]);
            // add entity declaration body node
            EntityDeclarationBodyNode = (EntityDeclarationBodyNode)AddChild("Entity Declaration Body",
                treeNode.ChildNodes[2]);

            // Registered by fully qualified name, whereas child references use the unqualified
            // name.
            DerivedEntityDetail.AddDerivedEntity(EntityQualifiedNameNode.FullyQualifiedName);


            AddChildReferences();


			IsADerivedEntity = true;

            AsString = EntityQualifiedNameNode.Name;


        }

    }
}
