using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the Abstract Syntax Node (AST) of a header_inputs rule in the grammar.
    /// </summary>
    public abstract class HeaderInputsNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the VariableDeclarationsNode. This represents the optional declarations placed
        /// inside the header_inputs rule in the definition.
        /// </summary>
        public VariableDeclarationsNode VariableDeclarationsNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // With no children the declarations stay null, so readers must allow for missing
            // header inputs.
            if (treeNode.ChildNodes.Count > 0)
            {
                // The declarations are the second child of the rule.
                VariableDeclarationsNode =
                    (VariableDeclarationsNode)AddChild("Header Input Variable Declarations", treeNode.ChildNodes[1]);
            }

            AsString = "Header Inputs";
        }
    }
}
