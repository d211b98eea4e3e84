/*
 * Reads a change-type variable declaration from a parse node whose children are positional. The
 * first child names the change type, and the remaining children shift by one when that kind
 * carries an extra list item type.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ChangeTypeVariableDeclarationNode : VariableDeclarationAstNode
    {
        public string ChangeType { get; set; }
        public string NewPropertyName { get; set; }

        public string NewListItemType { get; set; }
        

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ChangeType = treeNode.ChildNodes[0].FindTokenAndGetText();

            // For ChangeListItemType the children are kind, variable type, new list item type,
            // variable name and new property name. Any other kind has four children and no list
            // item type, so NewListItemType stays null.
            if (ChangeType == "ChangeListItemType")
            {
                VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
                NewListItemType = treeNode.ChildNodes[2].FindTokenAndGetText();

                VariableName = treeNode.ChildNodes[3].Token.Text;
                NewPropertyName = treeNode.ChildNodes[4].FindTokenAndGetText();
            }
            else
            {
                VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
                VariableName = treeNode.ChildNodes[2].FindTokenAndGetText();
                NewPropertyName = treeNode.ChildNodes[3].FindTokenAndGetText();
            }

            AsString = "Change Type Variable Declaration";
        }
    }
}
