/*
 * Abstract node for a list of child entities. Children 1 to 3 give the list variable name, the
 * description comment and the body. It sets the body's external id property name, registers child
 * references, and pushes the list variable name down through every level of derived entities.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ChildEntityListDeclarationNode : BaseEntityDeclarationNode
    {
        public string ListVariableName { get; set; }



        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
			ListVariableName = treeNode.ChildNodes[1].Token.Text;
            // add entity description comment node
            EntityDescriptionCommentNode = (EntityDescriptionCommentNode)AddChild("Entity Description Comment", treeNode.ChildNodes[2]);
            // add entity declaration body node
            EntityDeclarationBodyNode = (EntityDeclarationBodyNode)AddChild("Entity Declaration",
                treeNode.ChildNodes[3]);

	        // The camel-cased entity name with "Id" appended.
	        EntityDeclarationBodyNode.ExternalNameOfIdProperty = $"{EntityQualifiedNameNode.Name.ToCamelCase()}Id";


            IsAChildEntityList = true;

            UsesStatement =
                new UsesStatement { QualifiedName = EntityQualifiedNameNode.QualifiedName };

            AddChildReferences();
            InitializeInheritedMembers(this,ListVariableName);

            // For example, entity "Order" with list "Lines" gives "List<Order> Lines".
            AsString = $"List<{EntityQualifiedNameNode.Name}> {ListVariableName}";


        }

	    /// <summary>
	    /// Recurses depth-first, so derived entities at every depth, not just the direct ones, get
	    /// the same InheritedListVariableName.
	    /// </summary>
	    internal static void InitializeInheritedMembers(BaseEntityDeclarationNode entityDeclarationNode, string listVariableName)
	    {
		    foreach (var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode
			    .DerivedEntityDeclarationNodes)
		    {
				derivedEntityDeclarationNode.EntityDeclarationBodyNode.InheritedListVariableName = listVariableName;
			    InitializeInheritedMembers(derivedEntityDeclarationNode, listVariableName);
		    }
	    }



    }
}
