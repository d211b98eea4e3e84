namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Generic List type node.
    /// </summary>
    public abstract class GenericListTypeNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Variable type, which is a qualified name.
        /// </summary>
        public QualifiedNameNode VariableType { get; set; }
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

            // Index 1 holds the element type. Index 0 is the list keyword token and is not kept.
            VariableType = AddChild("Qualified Name", treeNode.ChildNodes[1]) as QualifiedNameNode;

            // Help in debugging.
            this.AsString = "Generic List Type";
        }
        #endregion Main Methods
    }
}
