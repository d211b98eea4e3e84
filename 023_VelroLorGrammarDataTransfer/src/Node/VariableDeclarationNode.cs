namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Variable declaration node.
    /// </summary>
    public abstract class VariableDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Variable type.
        /// </summary>
        public string VariableType { get; set; }

        /// <summary>
        /// Variable name.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Variable type for which it is being mapped to.
        /// </summary>
        public QualifiedNameNode MapToVariableType { get; set; }

        /// <summary>
        /// Optional number.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Variable name for which it is being mapped to.
        /// </summary>
        public string MapToVariableName { get; set; }

        /// <summary>
        /// Determines if the variable is a nullable type.
        /// </summary>
        public bool IsNullableType { get; set; }

        /// <summary>
        /// Determines if the variable is a reference type.
        /// </summary>
        public bool IsReferenceType { get; set; }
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

            // VariableType is stored as the raw token text, including any trailing "?". The two
            // Determine helpers below depend on this.
            VariableType = treeNode.ChildNodes[0].FindTokenAndGetText();
            VariableName = treeNode.ChildNodes[1].FindTokenAndGetText();
            MapToVariableType = AddChild("Qualified Name", treeNode.ChildNodes[3])
                as QualifiedNameNode;
            MapToVariableName = treeNode.ChildNodes[4].FindTokenAndGetText();
            // Both helpers read VariableType, so they must run after it is assigned on the line
            // above.
            IsNullableType = DetermineIsNullableType();

            // Populates IsReferenceTypeof the declaration node, which is going to 
            // be extremeley helpful in interpretation.
            IsReferenceType = DetermineIsReferenceType();

            // If there is an optional number present.
            if (treeNode.ChildNodes.Count == 7)
            {
                // int.Parse throws on text that is not a valid int. If the optional number is
                // absent, Number stays 0.
                Number = int.Parse(treeNode.ChildNodes[6].FindTokenAndGetText());
            }

            // Help in debugging.
            this.AsString = "Variable Declaration";
        }
        #endregion Main Methods

        #region Declaration Helper Methods

        /// <summary>
        /// Determines if the declaration variable is nullable type.
        /// This is the question mark "?" present.
        /// </summary>
        /// <returns></returns>
        private bool DetermineIsNullableType()
        {
            // Only these three types count as nullable. "Text?" and "YesNoQuestion?" return false
            // here even though they carry "?".
            switch (VariableType)
            {
                case "Integer?":
                case "Decimal?":
                case "Date?"
                    :
                    return true;
            }

            // The match is exact and case-sensitive, so "integer?" returns false.
            return false;
        }

        /// <summary>
        /// Determines if the declaration variable is reference type.
        /// Any type that is not one of the built-in value types is a reference type.
        /// </summary>
        /// <returns></returns>
        private bool DetermineIsReferenceType()
        {
            // Every built-in name, with or without "?", counts as a value type here, including
            // Text. Any other name, for example a user type, returns true.
            switch (VariableType)
            {
                case "Integer":
                case "Integer?":
                case "Decimal":
                case "Decimal?":
                case "Date":
                case "Date?":
                case "Text":
                case "Text?":
                case "YesNoQuestion":
                case "YesNoQuestion?"
                    :
                    return false;
            }

            return true;
        }
        #endregion Declaration Helper Methods
    }
}
