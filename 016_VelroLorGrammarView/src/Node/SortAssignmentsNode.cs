/*
 * Gathers sort assignments: each child of the parse node is added as a child AST node and kept in
 * SortAssignmentNodes in source order. A parse node with no children gives an empty, non-null
 * list.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class SortAssignmentsNode : AstNodeBase<SourceCodeContext>
    {

        public List<SortAssignmentNode> SortAssignmentNodes { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            SortAssignmentNodes = new List<SortAssignmentNode>();
            foreach (var childNode in treeNode.ChildNodes)
            {
                // Every child is cast to SortAssignmentNode, so any child built as another node
                // type throws InvalidCastException.
                var sortAssignmentNode = (SortAssignmentNode)AddChild("SortAssignment", childNode);
                SortAssignmentNodes.Add(sortAssignmentNode);
            }
            AsString = "Sort Assignments";
        }
    }
}
