/*
 * Abstract node for a single child entity declaration. Child 1 supplies the variable name, child 2
 * the description comment and child 3 the body. The node marks itself as a child that needs a
 * parent id and registers its own child references.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ChildEntityDeclarationNode : BaseEntityDeclarationNode
    {
        public string VariableName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
			VariableName = treeNode.ChildNodes[1].Token.Text;
            // add entity description comment node
            EntityDescriptionCommentNode = (EntityDescriptionCommentNode)AddChild("Entity Description Comment", treeNode.ChildNodes[2]);
            // add entity declaration body node
            EntityDeclarationBodyNode = (EntityDeclarationBodyNode)AddChild("Entity Declaration Body",
                treeNode.ChildNodes[3]);

            IsAChildEntity = true;
			PropertyNameOfChildEntity = VariableName;

            RequiresParentId = true;

            UsesStatement =
                new UsesStatement {QualifiedName = EntityQualifiedNameNode.QualifiedName};

            // This call must follow the body assignment above, because AddChildReferences reads
            // EntityDeclarationBodyNode.
            AddChildReferences();

            AsString = EntityQualifiedNameNode.Name;


        }



    }
}
