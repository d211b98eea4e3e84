namespace VelroLor.Grammar.DataTransfer.Node
{
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Base process node.
    /// </summary>
    public abstract class BaseProcessMapNode : ProcessMapNode
    {
        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context,
            ParseTreeNode treeNode)
        {
            // The base Init reads child 1 as the base process name and children 3 and 5 as
            // qualified names, so a base process map must have the same child layout as a process
            // map.
            base.Init(context, treeNode);

            // Helps in debugging.
            this.AsString = "Base Process Map";
        }
    }
}
