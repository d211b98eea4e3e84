namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Data transfer type node defined in the grammar.
    /// </summary>
    public abstract class DataTransferDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        #region Properties

        /// <summary>
        /// Rest service data transfer declaration node.
        /// </summary>
        public RestServiceDataTransferDeclarationNode RestServiceDataTransferDeclarationNode { get; set; }

        /// <summary>
        /// Soap service data transfer declaration node.
        /// </summary>
        public SoapServiceDataTransferDeclarationNode SoapServiceDataTransferDeclarationNode { get; set; }

        /// <summary>
        /// Grpc service data transfer declaration node.
        /// </summary>
        public GrpcServiceDataTransferDeclarationNode GrpcServiceDataTransferDeclarationNode { get; set; }

        /// <summary>
        /// External service data transfer declaration node.
        /// </summary>
        public ExternalProcessDataTransferDeclarationNode ExternalProcessDataTransferDeclarationNode { get; set; }
        #endregion Properties

        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context,
            ParseTreeNode treeNode)
        {
            // Only the first child is looked at, so exactly one of the four declaration properties
            // is set and the other three stay null. An unknown term name leaves all four null.
            base.Init(context, treeNode);

            // Peform logic on the child node.
            switch (treeNode.ChildNodes[0].Term.Name)
            {
                case "rest_service_data_transfer_declaration":
                    RestServiceDataTransferDeclarationNode = AddChild("Rest Service Data Transfer Declaration",
                        treeNode.ChildNodes[0]) as RestServiceDataTransferDeclarationNode;
                    break;

                case "soap_service_data_transfer_declaration":
                    SoapServiceDataTransferDeclarationNode = AddChild("Soap Service Data Transfer Declaration",
                        treeNode.ChildNodes[0]) as SoapServiceDataTransferDeclarationNode;
                    break;

                case "grpc_service_data_transfer_declaration":
                    GrpcServiceDataTransferDeclarationNode = AddChild("Grpc Service Data Transfer Declaration",
                        treeNode.ChildNodes[0]) as GrpcServiceDataTransferDeclarationNode;
                    break;

                case "external_process_data_transfer_declaration":
                    ExternalProcessDataTransferDeclarationNode = AddChild("External Process Data Transfer Declaration",
                        treeNode.ChildNodes[0]) as ExternalProcessDataTransferDeclarationNode;
                    break;
            }

            // Helps in debugging.
            this.AsString = "Data Transfer Definition";
        }
        #endregion Main Methods
    }
}
