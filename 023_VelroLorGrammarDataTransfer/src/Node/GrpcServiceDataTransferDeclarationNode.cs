namespace VelroLor.Grammar.DataTransfer.Node
{
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Data transfer used for Grpc services.
    /// </summary>
    public abstract class GrpcServiceDataTransferDeclarationNode : DataTransferDeclarationNodeBase
    {
        #region Main Methods

        /// <summary>
        /// Initializes the node, validates the tree node, and gathers up all
        /// of the child nodes.
        /// </summary>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // All parsing is done in the base class; this override only sets the debugging label.
            base.Init(context, treeNode);

            // Helps in debugging.
            this.AsString = "Grpc Service Data Transfer Declaration";
        }
        #endregion Main Methods
    }
}
