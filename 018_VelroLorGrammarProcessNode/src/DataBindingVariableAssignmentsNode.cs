/*
 * Builds the AST node for a data binding's three variable assignments. They are read from child
 * slots 1, 3 and 5 of the parse node, and the other slots are not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DataBindingVariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public DataBindingVariableAssignmentNode SourceVariableAssignmentNode { get; set; }

        public DataBindingVariableAssignmentNode ListItemTypevarVariableAssignmentNode { get; set; }

        public DataBindingVariableAssignmentNode FieldContainervariVariableAssignmentNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.SourceVariableAssignmentNode = (DataBindingVariableAssignmentNode)this.AddChild("Source Name", treeNode.ChildNodes[1]);
            // Only the first of the three assignments is flagged as the source, which lets it be
            // told apart from the list item type and field container assignments.
            this.SourceVariableAssignmentNode.IsSourceVariableAssignment = true;
            this.ListItemTypevarVariableAssignmentNode = (DataBindingVariableAssignmentNode)this.AddChild("List Item Type Name", treeNode.ChildNodes[3]);
            this.FieldContainervariVariableAssignmentNode = (DataBindingVariableAssignmentNode)this.AddChild("Field Container Name", treeNode.ChildNodes[5]);

            this.AsString = "Data Binding Variable Assingments";
        }
    }
}
