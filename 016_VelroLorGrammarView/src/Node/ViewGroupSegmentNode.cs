/*
 * Builds a group segment node from an Irony parse node. Child tokens 1 to 3 give the type, base
 * name and variable name, and the body at child 4 supplies the secure-items flag and the
 * dependency list.
 */
#region Using
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
#endregion
namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewGroupSegmentNode : ViewSegmentAstNode
    {
        public string BaseName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
            BaseName = treeNode.ChildNodes[2].FindTokenAndGetText();
            VariableName = treeNode.ChildNodes[3].FindTokenAndGetText();

            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Body", treeNode.ChildNodes[4]);
            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            // This is the body's own list object, so adding the type below changes the body's
            // Dependencies too.
            Dependencies = ViewBlockBodyNode.Dependencies;
            Dependencies.Add(VariableType);

            AsString = "Group Segment";
        }
    }
}
