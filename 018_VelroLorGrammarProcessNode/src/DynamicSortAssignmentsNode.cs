/*
 * Collects every child of the parse node as a DynamicSortAssignmentNode, keeping source order, for
 * use by DynamicOrderByNode.
 */
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DynamicSortAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public List<DynamicSortAssignmentNode> DynamicSortAssignmentNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            
            this.DynamicSortAssignmentNodes = new List<DynamicSortAssignmentNode>();

            // Each child is cast, so a child of another node type makes the cast throw; with no
            // children, the list is simply empty.
            foreach (var item in treeNode.ChildNodes)
            {
                this.DynamicSortAssignmentNodes.Add((DynamicSortAssignmentNode)this.AddChild("Dynamic Sort Assignment", item));
            }

            this.AsString = "Dynamic Sort Assignments";
        }
    }
}
