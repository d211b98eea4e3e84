namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Base process node.
    /// </summary>
    public abstract class ProcessMapNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Name of the base process map that contains the extensions.
        /// </summary>
        public string BaseProcessName { get; set; }

        /// <summary>
        /// Qualified name of the process map.
        /// </summary>
        public QualifiedNameNode ProcessQualifiedNameNode { get; set; }

        /// <summary>
        /// Qualified name of the root node to which the process maps to.
        /// </summary>
        public QualifiedNameNode RootProcessQualifiedNameNode { get; set; }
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

            // Index 1 is the base process name. Indices 3 and 5 are qualified names, and the even
            // indices are grammar tokens.
            BaseProcessName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ProcessQualifiedNameNode = AddChild("Process Qualified Name", treeNode.ChildNodes[3]) 
                as QualifiedNameNode;
            RootProcessQualifiedNameNode = AddChild("Root Process Qualified Name", treeNode.ChildNodes[5]) 
                as QualifiedNameNode;

            // Helps in debugging.
            this.AsString = "Process Map";
        }
        #endregion Main Methods
    }
}
