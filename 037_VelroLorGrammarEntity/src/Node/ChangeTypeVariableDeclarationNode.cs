/*
 * Abstract variable declaration node for change-type statements. It sets its flags and the new
 * property name from the parse tree and only then calls base.Init.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
	public abstract class ChangeTypeVariableDeclarationNode : VariableDeclarationNode
	{
		public bool IsAForeignKey { get; set; }

		public override void Init(AstContext context, ParseTreeNode treeNode)
	    {
	        IsChangeTypeDeclaration = true;
	        // The "ChangeListItemType" form has an extra token, so the new property name sits at
	        // child 4 instead of child 3.
	        if (treeNode.ChildNodes[0].FindTokenAndGetText() == "ChangeListItemType")
	        {
		        IsChangeListItemTypeDeclaration = true;
				NewPropertyName = treeNode.ChildNodes[4].FindTokenAndGetText();
	        }
	        else
	        {
				NewPropertyName = treeNode.ChildNodes[3].FindTokenAndGetText();
	        }
	        base.Init(context, treeNode);
	    }
    }
}
