namespace VelroLor.Grammar.DataTransfer.Node
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// DataTransfer body node.
    /// </summary>
    public abstract class DataTransferBodyNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// List of other DataTransfer inside a DataTransfer.
        /// </summary>
        public List<UsesStatementNode> UsesStatementNodes { get; set; }

        /// <summary>
        /// List of process maps within the body.
        /// </summary>
        public List<ProcessMapNode> ProcessMapNodes { get; set; }

        /// <summary>
        /// List of base process maps within the body.
        /// </summary>
        public List<BaseProcessMapNode> BaseProcessMapNodes { get; set; }

        /// <summary>
        /// List of derived process maps within the body.
        /// </summary>
        public List<DerivedProcessMapNode> DerivedProcessMapNodes { get; set; }
        
        /// <summary>
        /// List of variable declaration nodes in the class body block.
        /// </summary>
        public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }

        /// <summary>
        /// List of generic list declaration nodes in the class body block.
        /// </summary>
        public List<GenericListDeclarationNode> GenericListDeclarationNodes { get; set; }

        /// <summary>
        /// List of variable assignment nodes in the DataTransfer body block.
        /// 
        /// This is used to pick up service variables.
        /// </summary>
        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }

        /// <summary>
        /// Service variable that holds the target namespace.
        /// </summary>
        public string TargetNamespace { get; set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes the collections.
        /// </summary>
        protected DataTransferBodyNode()
        {
            UsesStatementNodes = new List<UsesStatementNode>();
            ProcessMapNodes = new List<ProcessMapNode>();
            BaseProcessMapNodes = new List<BaseProcessMapNode>();
            DerivedProcessMapNodes = new List<DerivedProcessMapNode>();
            VariableDeclarationNodes = new List<VariableDeclarationNode>();
            GenericListDeclarationNodes = new List<GenericListDeclarationNode>();
            VariableAssignmentNodes = new List<VariableAssignmentNode>();
        }
        #endregion Constructors

        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // Base initialisation runs before any AddChild call, so the node is set up before
            // children are attached to it.
            base.Init(context, treeNode);

            // Perform logic on the child nodes.
            foreach (ParseTreeNode currentChildNode in treeNode.ChildNodes)
            {
                // Children are matched by grammar term name, so renaming a rule in the grammar
                // silently drops those children here. Terms that are not listed, such as
                // punctuation, are skipped.
                switch (currentChildNode.Term.Name)
                {
                    case "uses_statement":
                        // AddChild results are cast with as, so a node of an unexpected type is
                        // added to the list as null.
                        UsesStatementNodes.Add(AddChild("Uses Statement", currentChildNode) as UsesStatementNode);
                        break;

                    case "process_map":
                        ProcessMapNodes.Add(AddChild("Process Map", currentChildNode) as ProcessMapNode);
                        break;

                    case "base_process_map":
                        BaseProcessMapNodes.Add(AddChild("Base Process Map", currentChildNode) as BaseProcessMapNode);
                        break;

                    case "derived_process_map":
                        DerivedProcessMapNodes.Add(AddChild("Derived Process Map", currentChildNode) as DerivedProcessMapNode);
                        break;

                    case "variable_declaration":
                        VariableDeclarationNodes.Add(AddChild("Variable Declaration", currentChildNode) as VariableDeclarationNode);
                        break;

                    case "generic_list_declaration":
                        GenericListDeclarationNodes.Add(AddChild("Generic List Declaration", currentChildNode) as GenericListDeclarationNode);
                        break;

                    case "variable_assignment":
                        VariableAssignmentNodes.Add(AddChild("Variable Assignment", currentChildNode) as VariableAssignmentNode);
                        break;
                }
            }

            // This runs after the loop so that every assignment in the body is already collected
            // before the service variables are looked up.
            PopulateServiceVariables(VariableAssignmentNodes);

            // Helps in debugging.
            this.AsString = "Data Transfer Body";
        }
        #endregion Main Methods

        #region Constructor Helper Methods

        /// <summary>
        /// Determines what service variables are present and then assigns them to the 
        /// body nodes services variables properties.
        /// </summary>
        /// <param name="variableAssignmentNodes"></param>
        private void PopulateServiceVariables(List<VariableAssignmentNode> variableAssignmentNodes)
        {
            // If no assignment is named TargetNamespace, this becomes the empty string, not null.
            TargetNamespace = PopulateVariable(variableAssignmentNodes,
                "TargetNamespace");
        }

        /// <summary>
        /// This determines what service variable is present before returning that value.
        /// </summary>
        /// <param name="variableAssignmentNodes"></param>
        /// <param name="variableName"></param>
        /// <returns></returns>
        protected string PopulateVariable(List<VariableAssignmentNode> variableAssignmentNodes,
            string variableName)
        {
            // Defaults to the empty string, so callers never get null when the variable is absent.
            string variableValue = string.Empty;
            // Only the first assignment with a matching name counts. The match is an exact,
            // case-sensitive string compare, so "targetNamespace" would not match
            // "TargetNamespace".
            var tempVariableAssignmentNode =
                variableAssignmentNodes.FirstOrDefault(
                    currentVariableAssignmentNode => currentVariableAssignmentNode.VariableName == variableName);

            // If it comes back null, then a service variable wasn't present.
            if (tempVariableAssignmentNode != null)
            {
                variableValue = tempVariableAssignmentNode.VariableValue;
            }

            return variableValue;
        }
        #endregion Constructor Helper Methods

        #region Source Generate Methods

        /// <summary>
        /// Iterates through all of the uses statements and has them generate their source.
        /// </summary>
        /// <param name="sourceCodeContext"></param>
        /// <returns></returns>
        public string GenerateUsesStatmentsSource(SourceCodeContext sourceCodeContext)
        {
            var tempStringWriter = new StringWriter();

            foreach (var currentUsesStatementNode in UsesStatementNodes)
            {
                // Output follows declaration order, with nothing written between statements.
                tempStringWriter.Write(currentUsesStatementNode.GenerateSource(sourceCodeContext));
            }

            return tempStringWriter.ToString();
        }

        /// <summary>
        /// Iterates through all of the process maps and has them generate their source.
        /// </summary>
        /// <param name="sourceCodeContext"></param>
        /// <returns></returns>
        public string GenerateProcessMapsSource(SourceCodeContext sourceCodeContext)
        {
            var tempStringWriter = new StringWriter();

            // Base process maps are written first, then plain process maps, then derived ones,
            // whatever their order in the source, so a derived map's output always follows the
            // bases it names.
            foreach (var currentBaseProcessMapNode in BaseProcessMapNodes)
            {
                tempStringWriter.Write(currentBaseProcessMapNode.GenerateSource(sourceCodeContext));
            }

            foreach (var currentProcessMapNode in ProcessMapNodes)
            {
                tempStringWriter.Write(currentProcessMapNode.GenerateSource(sourceCodeContext));
            }

            foreach (var currentDerivedProcessMapNode in DerivedProcessMapNodes)
            {
                tempStringWriter.Write(currentDerivedProcessMapNode.GenerateSource(sourceCodeContext));
            }

            return tempStringWriter.ToString();
        }
        #endregion Source Generate Methods
    }
}
