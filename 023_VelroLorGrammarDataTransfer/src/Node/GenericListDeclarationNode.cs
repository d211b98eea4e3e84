namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Generic List Declaration node.
    /// </summary>
    public abstract class GenericListDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Generic List type.
        /// </summary>
        public GenericListTypeNode GenericListTypeNode { get; set; }

        /// <summary>
        /// Variable name of the generic list.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Generic List type for which it is being mapped to.
        /// </summary>
        public GenericListTypeNode MapToGenericListTypeNode { get; set; }

        /// <summary>
        /// Mapped variable name of the generic list.
        /// </summary>
        public string MapToVariableName { get; set; }

        /// <summary>
        /// Optional additional property.
        /// </summary>
        public int Number { get; set; }
        #endregion Properties

        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context,
            ParseTreeNode treeNode)
        {
            // The map-to list type is at index 3 and its variable at index 4. Index 2 is a grammar
            // token.
            base.Init(context, treeNode);

            GenericListTypeNode = AddChild("Generic List Type", treeNode.ChildNodes[0]) 
                as GenericListTypeNode;
            VariableName = treeNode.ChildNodes[1].FindTokenAndGetText();
            MapToGenericListTypeNode = AddChild("Map To Generic List Type", treeNode.ChildNodes[3]) 
                as GenericListTypeNode;
            MapToVariableName = treeNode.ChildNodes[4].FindTokenAndGetText();

            // The trailing number is present only when there are exactly 7 children. Otherwise
            // Number stays 0, so 0 cannot be told apart from a missing number.
            if (treeNode.ChildNodes.Count == 7)
            {
                // int.Parse throws on text that is not a valid int, including values beyond Int32
                // range.
                Number = int.Parse(treeNode.ChildNodes[6].FindTokenAndGetText());
            }

            // Help in debugging.
            this.AsString = "Generic List Declaration";
        }
        #endregion Main Methods
    }
}
