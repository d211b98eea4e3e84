/*
 * Builds a view variable declaration whose shape is chosen by its number of parse children. Two
 * children mean type and name, three a generic list type with an element type, and four a type,
 * name, Id node and assignments.
 */
#region Using
using System.Collections.Generic;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
#endregion
namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewVariableDeclarationNode : ViewDeclarationAstNode
    {
        public List<string> Dependencies { get; set; }
        public bool IsList { get; set; }
        public string ListType { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // A new list is made on each Init. Only the four-child form adds to it, so the other
            // forms leave it empty.
            Dependencies = new List<string>();
            VariableType = treeNode.ChildNodes[0].FindTokenAndGetText();

            // With any other child count, VariableName stays unset and VariableType keeps child
            // 0's token.
            if (treeNode.ChildNodes.Count == 2)
            {
                VariableName = treeNode.ChildNodes[1].FindTokenAndGetText();
            }

            if (treeNode.ChildNodes.Count == 3)
            {
                IsList = true;
                ListType = treeNode.ChildNodes[1].FindTokenAndGetText();
                // For example, children "List", "Item" and "items" give VariableType "List<Item>"
                // and VariableName "items".
                VariableType = $"{VariableType}<{ListType}>";
                VariableName = treeNode.ChildNodes[2].FindTokenAndGetText();
            }

            if (treeNode.ChildNodes.Count == 4)
            {
                VariableName = treeNode.ChildNodes[1].FindTokenAndGetText();

                ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[2]);

                VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[3]);
                Dependencies.AddRange(VariableAssignmentsNode.Dependencies);
            }

            AsString = "View Variable Declaration";
        }
    }
}
