namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Variable assignment node.
    /// </summary>
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Variable name.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Variable value.
        /// </summary>
        public string VariableValue { get; set; }
        #endregion Properties

        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context,
            ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Only the name token and the value token are read. Their text is stored as written,
            // with no trimming or conversion.
            VariableName = treeNode.ChildNodes[0].FindTokenAndGetText();
            VariableValue = treeNode.ChildNodes[1].FindTokenAndGetText();

            // Helps in debugging.
            this.AsString = "Variable Assignment";
        }
        #endregion Main Methods
    }
}
