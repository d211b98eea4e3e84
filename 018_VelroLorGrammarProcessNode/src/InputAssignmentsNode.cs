using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of an input_assignments rule in the grammar.
    /// </summary>
    public abstract class InputAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the variable assignments in the input parameter containers.
        /// </summary>
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this entire rule contains a
        /// ConvertToIdString call. This is useful in determining whether to exclude
        /// these from duplicate detection as they are implicitly converted in models.
        /// </summary>
        public bool ContainsConvertToIdString { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // An empty rule leaves VariableAssignmentsNode null and ContainsConvertToIdString
            // false.
            if (treeNode.ChildNodes.Count > 0)
            {
                VariableAssignmentsNode = (VariableAssignmentsNode) AddChild("Variable Assignments", treeNode.ChildNodes[0]);
                // The flag is copied after the child is built, because it comes from that child's
                // own Init.
                ContainsConvertToIdString = VariableAssignmentsNode.ContainsConvertToIdString;
            }

            AsString = "Input Assignments";
        }
    }
}
