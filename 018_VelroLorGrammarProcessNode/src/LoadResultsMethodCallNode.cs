using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a load_results_method_call in the grammar.
    /// </summary>
    public abstract class LoadResultsMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the event qualified name.
        /// </summary>
        public QualifiedNameNode EventQualifiedNameNode { get; set; }

        /// <summary>
        /// Gets or sets the inputs to the process.
        /// </summary>
        public InputAssignmentsNode InputAssignmentsNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            EventQualifiedNameNode = (QualifiedNameNode) AddChild("Event Qualified Name", treeNode.ChildNodes[2]);

            // The event name is at index 2, and the optional input assignments, when present, make
            // the fourth child at index 3.
            if (treeNode.ChildNodes.Count == 4) // 4 child nodes means the input_assignments was present
            {
                InputAssignmentsNode = (InputAssignmentsNode) AddChild("Process Inputs", treeNode.ChildNodes[3]);
            }

            AsString = "Load Results Method";
        }
    }
}
