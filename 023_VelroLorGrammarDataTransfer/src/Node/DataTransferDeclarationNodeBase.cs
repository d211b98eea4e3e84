namespace VelroLor.Grammar.DataTransfer.Node
{
    using System.Collections.Generic;
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Source as defined in the grammar.
    /// </summary>
    public abstract class DataTransferDeclarationNodeBase : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// DataTransfer QualifiedName node present.
        /// </summary>
        public QualifiedNameNode DataTransferQualifiedNameNode { get; set; }

        /// <summary>
        /// Map to name.
        /// </summary>
        public QualifiedNameNode MapToName { get; set; }

        /// <summary>
        /// Base type qualified name node do data transfer inherits from, if it is derived.
        /// </summary>
        public QualifiedNameNode BaseTypeQualifiedNameNode { get; set; }

        /// <summary>
        /// Data transfer body node within the data transfer declaration.
        /// </summary>
        public DataTransferBodyNode DataTransferBodyNode { get; set; }

        /// <summary>
        /// Determines if the data transfer is derived from another.
        /// </summary>
        public bool IsDerived { get; set; }

        /// <summary>
        /// Data transfer type.
        /// </summary>
        public string DataTransferType { get; set; }
        #endregion Properties

        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context,
            ParseTreeNode treeNode)
        {
            // The child count tells the two forms apart: 6 for a plain declaration and 7 when a
            // base type is given. Any other count leaves every property unset and IsDerived false.
            base.Init(context, treeNode);

            List<ParseTreeNode> childNodes = treeNode.ChildNodes;

            // This means a base datatransfer.
            if (childNodes.Count == 6)
            {
                // Child 2, and child 5 in this form, are grammar tokens and are not read; index 3
                // is the map-to name.
                DataTransferType = childNodes[0].FindTokenAndGetText();
                DataTransferQualifiedNameNode = AddChild("Data Transfer Qualified Name",
                    childNodes[1]) as QualifiedNameNode;
                MapToName = AddChild("Map To Qualified Name", childNodes[3]) as QualifiedNameNode;
                DataTransferBodyNode = AddChild("Data Transfer Body", childNodes[4]) as DataTransferBodyNode;
            }
                // This means a derived datatransfer.
            else if (childNodes.Count == 7)
            {
                DataTransferType = childNodes[0].FindTokenAndGetText();
                DataTransferQualifiedNameNode = AddChild("Data Transfer Qualified Name",
                    childNodes[1]) as QualifiedNameNode;
                MapToName = AddChild("Map To Qualified Name", childNodes[3]) as QualifiedNameNode;
                // The extra child at index 4 shifts the body from index 4 to index 5.
                BaseTypeQualifiedNameNode = AddChild("Base Type Qualified Name", childNodes[4]) as QualifiedNameNode;
                DataTransferBodyNode = AddChild("Data Transfer Body", childNodes[5]) as DataTransferBodyNode;

                // IsDerived is set only in this branch; in every other case it keeps its default
                // of false.
                IsDerived = true;
            }

            // Helps in debugging.
            this.AsString = "Data Transfer Declaration";
        }
        #endregion Main Methods
    }
}
