/*
 * Builds the root of a process tree from the grammar term of its first child, and attaches that
 * child as one of eleven typed definition properties. Each child is created through AddChild and
 * cast with 'as', so the chosen property holds null if the created node is not of the expected
 * type. Every property that is not matched stays null, so callers tell the kind of process apart
 * by checking which property is set.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ProcessRootNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// At most one of the definition properties below is non-null after Init, and which one
        /// depends on the term name of the first child.
        /// </summary>
        public ProcessDefinitionNode ProcessDefinitionNode { get; set; }
        public RestDataTransferProcessDefinitionNode RestDataTransferProcessDefinitionNode { get; set; }
        public SoapDataTransferProcessDefinitionNode SoapDataTransferProcessDefinitionNode { get; set; }
        public GrpcDataTransferProcessDefinitionNode GrpcDataTransferProcessDefinitionNode { get; set; }
        public ExternalDataTransferProcessDefinitionNode ExternalDataTransferProcessDefinitionNode { get; set; }
        public DerivedExternalDataTransferProcessDefinitionNode DerivedExternalDataTransferProcessDefinitionNode { get; set; }
        public ViewProcessDefinitionNode ViewProcessDefinitionNode { get; set; }
        public DerivedProcessDefinitionNode DerivedProcessDefinitionNode { get; set; }
        public DerivedRestDataTransferProcessDefinitionNode DerivedRestDataTransferProcessDefinitionNode { get; set; }
        public DerivedSoapDataTransferProcessDefinitionNode DerivedSoapDataTransferProcessDefinitionNode { get; set; }
        public DerivedGrpcDataTransferProcessDefinitionNode DerivedGrpcDataTransferProcessDefinitionNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Only ChildNodes[0] is inspected and any further children are ignored. The case
            // strings must match the grammar's term names exactly, because a string switch
            // compares ordinally and is case-sensitive.
            switch (treeNode.ChildNodes[0].Term.Name)
            {
                case "process_definition":
                    ProcessDefinitionNode = AddChild("Process Definition", treeNode.ChildNodes[0]) as ProcessDefinitionNode;
                    break;
                // The REST, SOAP and gRPC forms share the label "Data Transfer Process
                // Definition", so the label alone does not tell them apart; the populated property
                // does.
                case "rest_data_transfer_process_definition":
                    RestDataTransferProcessDefinitionNode = AddChild("Data Transfer Process Definition", treeNode.ChildNodes[0]) as RestDataTransferProcessDefinitionNode;
                    break;
                case "soap_data_transfer_process_definition":
                    SoapDataTransferProcessDefinitionNode = AddChild("Data Transfer Process Definition", treeNode.ChildNodes[0]) as SoapDataTransferProcessDefinitionNode;
                    break;
                case "grpc_data_transfer_process_definition":
                    GrpcDataTransferProcessDefinitionNode = AddChild("Data Transfer Process Definition", treeNode.ChildNodes[0]) as GrpcDataTransferProcessDefinitionNode;
                    break;
                case "view_process_definition":
                    ViewProcessDefinitionNode = AddChild("View Process Definition", treeNode.ChildNodes[0]) as ViewProcessDefinitionNode;
                    break;
                case "derived_process_definition":
                    DerivedProcessDefinitionNode = AddChild("Derived Process Definition", treeNode.ChildNodes[0]) as DerivedProcessDefinitionNode;
                    break;
                // The three derived transport forms also share one label, "Derived Data Transfer
                // Process Definition".
                case "derived_rest_data_transfer_process_definition":
                    DerivedRestDataTransferProcessDefinitionNode = AddChild("Derived Data Transfer Process Definition", treeNode.ChildNodes[0]) as DerivedRestDataTransferProcessDefinitionNode;
                    break;
                case "derived_soap_data_transfer_process_definition":
                    DerivedSoapDataTransferProcessDefinitionNode = AddChild("Derived Data Transfer Process Definition", treeNode.ChildNodes[0]) as DerivedSoapDataTransferProcessDefinitionNode;
                    break;
                case "derived_grpc_data_transfer_process_definition":
                    DerivedGrpcDataTransferProcessDefinitionNode = AddChild("Derived Data Transfer Process Definition", treeNode.ChildNodes[0]) as DerivedGrpcDataTransferProcessDefinitionNode;
                    break;
                case "external_data_transfer_process_definition":
                    ExternalDataTransferProcessDefinitionNode = AddChild("External Data Transfer Process Definition", treeNode.ChildNodes[0]) as ExternalDataTransferProcessDefinitionNode;
                    break;
                case "derived_external_data_transfer_process_definition":
                    DerivedExternalDataTransferProcessDefinitionNode = AddChild("Derived External Data Transfer Process Definition", treeNode.ChildNodes[0]) as DerivedExternalDataTransferProcessDefinitionNode;
                    break;
            }

            // There is no default case, so an unknown term name leaves all eleven properties null,
            // yet the node is still labelled as the process root.
            AsString = "Process Root";
        }
    }
}
