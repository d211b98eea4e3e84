/*
 * Builds a single segment node with the same child layout as the container variant: 1 to 3 give
 * the type, base name and name, 4 the Id node and 5 the body. Only the AsString label differs.
 */
#region Using
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
#endregion
namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewSingleSegmentNode : ViewSegmentAstNode
    {
        public string BaseName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
            BaseName = treeNode.ChildNodes[2].FindTokenAndGetText();
            VariableName = treeNode.ChildNodes[3].FindTokenAndGetText();

            // The cast throws InvalidCastException if AddChild builds a node of another type for
            // this child.
            ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[4]);

            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Body", treeNode.ChildNodes[5]);
            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            Dependencies = ViewBlockBodyNode.Dependencies;
            Dependencies.Add(VariableType);

            AsString = "Single Segment";
        }
    }
}
