/*
 * Holds a data binding call: the variable assignments at child 2 and the field map block at child
 * 3.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DataBindingMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public FieldMapBlockNode FieldMapBlockNode { get; set; }

        public DataBindingVariableAssignmentsNode DataBindingVariableAssignmentsNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Children 0 and 1 are not read. Each part goes into its own property, so callers need
            // not know the child positions.
            DataBindingVariableAssignmentsNode = (DataBindingVariableAssignmentsNode)AddChild("Data Binding Variable Assignments", treeNode.ChildNodes[2]);
            FieldMapBlockNode = (FieldMapBlockNode)AddChild("Field Map Block", treeNode.ChildNodes[3]);

            AsString = "Data Binding Method Call";
        }
    }
}
