using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a statement_list_local_variable_assignment rule in the grammar.
    /// </summary>
    public abstract class LocalVariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the variable assignment node.
        /// </summary>
        public VariableAssignmentNode VariableAssignmentNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The single child holds the whole assignment; this node only wraps it as a statement.
            VariableAssignmentNode =
                (VariableAssignmentNode)AddChild("Assignment Parts", treeNode.ChildNodes[0]);

            AsString = "Local Variable Assignment";
        }
    }
}
