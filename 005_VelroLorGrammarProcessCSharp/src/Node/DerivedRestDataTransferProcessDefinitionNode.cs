/*
 * Generates a REST data-transfer process. It sets the process name on the shared context, writes
 * the class through DerivedRestDataTransferProcessWriter, and then adds gRPC and REST service
 * layers when their endpoint nodes request them. Every writer gets the same context, so the name
 * has to be set before them. The returned string is empty.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DerivedRestDataTransferProcessDefinitionNode : Process.Node.DerivedRestDataTransferProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // This comes first, because each writer below reads the shared context.
            sourceCodeContext.ProcessName = DerivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

            DerivedRestDataTransferProcessWriter.OutputProcessClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

            // Expose a service endpoint, if that was specified
            if ( GrpcServiceEndpointNode.IsServiceEndpoint )
            {
                // The gRPC service class, contract and service process class are produced
                // together. Only the service class receives the endpoint node.
                GrpcServiceWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, GrpcServiceEndpointNode );
                GrpcServiceContractWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // Expose a service endpoint, if that was specified
            if ( RestServiceEndpointNode.IsServiceEndpoint )
            {
                // The REST controller also receives the input and output nodes, which the gRPC
                // service writer does not.
                RestServiceControllerWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode );
                // This repeats the gRPC branch's call, so it runs twice if both endpoints are
                // flagged.
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            return string.Empty;
        }
    }
}
