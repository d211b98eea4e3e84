namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Derived process node.
    /// </summary>
    public abstract class DerivedProcessMapNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Name of the base process this derives from.
        /// </summary>
        public string BaseProcessName { get; set; }

        /// <summary>
        /// Qualified name to determine where the XPath is pulling.
        /// </summary>
        public QualifiedNameNode ProcessQualifiedNameNode { get; set; }

        /// <summary>
        /// Qualified name to determine where the XPath is mapping to.
        /// </summary>
        public QualifiedNameNode DerivedProcessQualifiedNameNode { get; set; }

        /// <summary>
        /// Qualified name to determine root process, if any, the the derivedprocess
        /// is going to map to.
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

            // Children 0, 2, 4 and 6 are grammar tokens. The name sits at 1 and the qualified
            // names at 3, 5 and 7, so the rule must have at least 8 children.
            BaseProcessName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ProcessQualifiedNameNode = AddChild("Process Qualified Name", treeNode.ChildNodes[3])
                as QualifiedNameNode;
            DerivedProcessQualifiedNameNode = AddChild("Derived Process Qualified Name", treeNode.ChildNodes[5]) 
                as QualifiedNameNode;
            RootProcessQualifiedNameNode = AddChild("Root Process Qualified Name", treeNode.ChildNodes[7]) 
                as QualifiedNameNode;


            // Helps in debugging.
            this.AsString = "Derived Process Map";
        }
        #endregion Main Methods
    }
}
