namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Source as defined in the grammar.
    /// </summary>
    public abstract class UsesStatementNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Uses statement type.
        /// </summary>
        public string UsesStatementType { get; set; }

        /// <summary>
        /// Qualified name.
        /// </summary>
        public QualifiedNameNode QualifiedNameNode { get; set; }
        #endregion Properties

        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Index 1 is the type word. Index 0 is the leading keyword token and is not stored.
            UsesStatementType = treeNode.ChildNodes[1].FindTokenAndGetText();
            // "this." is needed because the property has the same name as its type.
            this.QualifiedNameNode = AddChild("Qualified Name", treeNode.ChildNodes[2]) 
                as QualifiedNameNode;

            // Helps in debugging.
            this.AsString = "Uses Statement";
        }
        #endregion Main Methods
    }
}
