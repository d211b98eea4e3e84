/*
 * Generates a SOAP data-transfer process. It records the process name on the shared context,
 * writes the class through DerivedSoapDataTransferProcessWriter, and then emits gRPC and REST
 * service layers only for the endpoints that are flagged. All writers are given the same context,
 * so setting the name first makes it visible to each of them. The caller receives an empty string.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;
using VelroLor.Grammar.Process.Node;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DerivedSoapDataTransferProcessDefinitionNode : Process.Node.DerivedSoapDataTransferProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // Must run before the writers, because they all receive this context.
            sourceCodeContext.ProcessName = DerivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

            DerivedSoapDataTransferProcessWriter.OutputProcessClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

            // Expose a service endpoint, if that was specified
            if ( GrpcServiceEndpointNode.IsServiceEndpoint )
            {
                // gRPC exposure writes the service class, the contract and the service process
                // class. Only the first of these receives the endpoint node.
                GrpcServiceWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, GrpcServiceEndpointNode );
                GrpcServiceContractWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // Expose a service endpoint, if that was specified
            if ( RestServiceEndpointNode.IsServiceEndpoint )
            {
                RestServiceControllerWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode );
                // This is the same call as in the gRPC branch, so it runs twice when both
                // endpoints are flagged.
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            return string.Empty;
        }
    }
}
